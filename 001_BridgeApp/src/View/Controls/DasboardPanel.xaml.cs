/*
 * Dashboard tile with a black and a red uppercase title over an image whose height follows its
 * width at a 1:3.11 ratio; the constructor builds the XAML tree before ManageContent runs, and
 * setting the image makes the container lay out again.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridgeApp.View.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DasboardPanel : BaseButtonFrameView
    {
        public DasboardPanel()
        {
            InitializeComponent();
            ManageContent();
        }

        public string TextBlack
        {
            get => TitleBlack.Text;
			// Stored uppercase, so reading back gives the converted text; value must not be null.
			set => TitleBlack.Text = value.ToUpper();
        }

        public string TextRed
        {
			get => TitleRed.Text;
			set => TitleRed.Text = value.ToUpper();
        }

		public new EmbeddedResourceImageSource Image
		{
			get => null;
			set
			{
				PanelImage.Source = value;
				Container.ForceLayout();
			}
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			// For example, a width of 311 gives a height of 100.
			var newMinHeigt = PanelImage.Width / 3.11;
			// Skips the request once the image already has that height.
			if (PanelImage.Height != newMinHeigt)
			{
				PanelImage.HeightRequest = newMinHeigt;
			}
		}
	}
}
