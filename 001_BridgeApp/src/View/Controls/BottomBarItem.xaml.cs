/*
 * A bottom-bar button that shows a title with an optional SVG icon, filling both in its
 * constructor.
 */
namespace BridgeApp.View.Controls {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class BottomBarItem : BaseButtonFrameView {
        
        /// <summary>
        /// Becomes true only when an icon is given, and stays false for items with only a title.
        /// </summary>
        public bool MustSeparate;

        public Xamarin.Forms.Color TextColor {
            get { return Title.TextColor; }
            set { Title.TextColor = value; }
        }

        public BottomBarItem(FFImageLoading.Svg.Forms.SvgImageSource icon, string title)
        {
            InitializeComponent();

            ManageContent();
            
            Title.Text = title;

            if (icon != null)
            {
                SvgIcon.Source = icon;
                MustSeparate = true;
            }
            else
            {
                // Without an icon, the image view is taken out of the layout instead of being left
                // empty.
                Container.Children.Remove(SvgIcon);
		    }
	    }

	    public void SetTitle(string title)
	    {
		    Title.Text = title;
	    }
    }
}
