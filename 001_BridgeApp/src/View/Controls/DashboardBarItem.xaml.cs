/*
 * Dashboard bar entry exposing its XAML caption and SVG icon as settable properties.
 */
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// ReSharper disable RedundantNameQualifier

namespace BridgeApp.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardBarItem : BaseButtonFrameView
    {
        public DashboardBarItem()
        {
            // Builds Title and SvgIcon, which Text and Icon dereference.
            InitializeComponent();
            
            ManageContent();
        }
        
        public string Text
        {
            get => Title.Text;
            set => Title.Text = value;
        }

        public new SvgImageSource Icon
        {
            // Always null; the assigned source is not read back.
            get => null;
            set=> SvgIcon.Source = value;
        }
    }
}
