/*
 * Shows a help screen with four tappable items, stacked and centered: contact form, AGB,
 * regulations and disclaimer. InitializeComponents creates the items, and BuildView and
 * InitializeGestureCallbacks then use those same fields, so the items must exist before either
 * runs. Each tap opens a WebContentPage through BaseContentPage.GetInstance, passing the item's
 * localized title and a fixed web address as constructor arguments.
 */
using BridgeApp.Resources.Values;
using BridgeApp.View.Controls;
using Xamarin.Forms;

namespace BridgeApp.View.Pages
{
    public class HelpPage : BaseContentPage
    {
        private SimpleItem _contactBtn;
        private SimpleItem _agbBtn;
        private SimpleItem _regulationsBtn;
        private SimpleItem _disclaimerBtn;

        public HelpPage() : base(false)
        {
        }

        /// <summary>
        /// Each item gets a localized label and an SVG icon loaded from the app resources.
        /// </summary>
        protected override void InitializeComponents()
        {
            _contactBtn = new SimpleItem()
            {
                Text = Strings.ContactForm,
                Icon = _resProvider.GetSvgImageFromRes("ic_contact.svg")
            };
            _agbBtn = new SimpleItem()
            {
                Text = Strings.AGB,
                Icon = _resProvider.GetSvgImageFromRes("ic_agb.svg")
            };
            _regulationsBtn = new SimpleItem()
            {
                Text = Strings.Regulations,
                Icon = _resProvider.GetSvgImageFromRes("ic_regulations.svg")
            };
            _disclaimerBtn = new SimpleItem()
            {
                Text = Strings.Disclaimer,
                Icon = _resProvider.GetSvgImageFromRes("ic_disclaimer.svg")
            };
        }

        protected override void BuildView()
        {
            // The items appear in this order, from top to bottom, centered vertically in the page.
            StackLayout help = new StackLayout()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = {
                    _contactBtn,
                    _agbBtn,
                    _regulationsBtn,
                    _disclaimerBtn
                }
            };

            Content = WrapInViewContainer(help, true);
        }

        protected override string GetTitle()
        {
            return Strings.Help;
        }

        protected override void InitializeBottomBar()
        {
            DefaultBottomBarInitialization();
        }
        
        protected override void InitializeGestureCallbacks()
        {
            // Every handler opens the same page type and passes the same item's localized title,
            // so each web page's heading matches the item tapped.
            _agbBtn.SetOnTapListener(new OnTapListener(() =>
            {
                _navigationListener.ChangePage(BaseContentPage.GetInstance(
                    typeof(WebContentPage),
                    new object[] { Strings.AGB, "https://www.vendor.example/legalnavigation/agb/" }
                ), true);
            }));
            _contactBtn.SetOnTapListener(new OnTapListener(() =>
            {
                _navigationListener.ChangePage(BaseContentPage.GetInstance(
                    typeof(WebContentPage),
                    new object[] { Strings.ContactForm, "https://www.vendor.example/kontakt/" }
                ), true);
            }));
             _regulationsBtn.SetOnTapListener(new OnTapListener(() =>
            {
                _navigationListener.ChangePage(BaseContentPage.GetInstance(
                    typeof(WebContentPage),
                    new object[] { Strings.Regulations, "https://www.vendor.example/legalnavigation/datenschutzbestimmungen/" }
                ), true);
            }));
            _disclaimerBtn.SetOnTapListener(new OnTapListener(() =>
            {
                _navigationListener.ChangePage(BaseContentPage.GetInstance(
                    typeof(WebContentPage),
                    new object[] { Strings.Disclaimer, "https://www.vendor.example/legalnavigation/impressum/" }
                ), true);
            }));
        }
    }
}
