/*
 * Button-like frame view that forwards its text and SVG icon to the Title and SvgIcon elements
 * built from its XAML.
 */
using BridgeApp.Resources.Values;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridgeApp.View.Controls {

    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class SimpleItem : BaseButtonFrameView {
        public SimpleItem() {
            InitializeComponent();
            // Runs after InitializeComponent so the XAML elements already exist when ManageContent
            // runs.
            ManageContent();
        }

        public string Text {
            get { return Title.Text; }
            set { Title.Text = value; }
        }

        public FFImageLoading.Svg.Forms.SvgImageSource Icon {
            get {
                return null;
            }

            set {
                SvgIcon.Source = value;
            }
        }
    }
}
