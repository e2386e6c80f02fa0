/*
 * Card-style button control that forwards its text, accent color and SVG icon onto named elements
 * of its XAML layout.
 */
using System;
using BridgeApp.Resources.Values;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridgeApp.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardView : BaseButtonFrameView
    {
        public CardView()
        {
            // Creates the Title, Separator and SvgIcon elements that the properties below write
            // to, so it must run before them.
            InitializeComponent();
            ManageContent();
        }

        public string Text
        {
            get => Title.Text;
            // Stored upper-cased, so setting "menu" shows "MENU", and the getter returns "MENU".
            set => Title.Text = value.ToUpper();
        }

        public Color AccentColor
        {
            get => Separator.Color;
            set => Separator.Color = value;
        }

        public SvgImageSource Icon
        {
            get => null;
            set => SvgIcon.Source = value;
        }
    }
}
