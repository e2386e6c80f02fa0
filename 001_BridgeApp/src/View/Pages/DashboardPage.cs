/*
 * Builds the dashboard: a header bar whose menu entries open web pages or the options page, two
 * tappable panels that lead to the project and device lists, and a bottom-bar item that shows the
 * connected bridge's name. Every tap handler goes through the navigation listener's ChangePage
 * with a page obtained from GetInstance. Each time the page appears it asks to enable Bluetooth,
 * but only when at least ten seconds have passed since the last request or since construction, and
 * it then checks storage permission. The connection callbacks keep the bottom-bar item's title up
 * to date.
 */
using BridgeApp.View.Controls;
using Plugin.Permissions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Strings = BridgeApp.Resources.Values.Strings;
using BridgeApp.Firmware;
using System;
using BridgeApp.Model;

namespace BridgeApp.View.Pages
{
    /// <summary>
    ///     The side menu is defined by specifying the sidebar content, and the main page content.
    /// </summary>
    public class DashboardPage : BaseContentPage, DashboardBar.ToggleCallback
    {
        private BridgeApp.View.Controls.DasboardPanel _projectCard;
        private BridgeApp.View.Controls.DasboardPanel _devicesCard;
        private BridgeApp.View.Controls.DashboardBar _headerBar;
        private StackLayout _image;
        /// <summary>
        /// DateTime ticks are 100 ns each, so 100,000,000 of them is the ten-second window that
        /// OnAppearing compares against.
        /// </summary>
        private long DURATION = 100000000; // Means 10 secs
        /// <summary>
        /// True while less than DURATION has passed since STARTTIME; it is recomputed on each
        /// OnAppearing.
        /// </summary>
        private bool TIMEOUT;
        /// <summary>
        /// Tick count taken at construction or at the most recent Bluetooth enable request.
        /// </summary>
        private long STARTTIME;
        private BottomBarItem _bridgeItem;

        public DashboardPage() : base(selfManaged: false)
        {
            _actionBar.HasBackButton = false;
            // Starting the clock here means that an appearance within ten seconds of construction
            // does not ask for Bluetooth.
            STARTTIME = System.DateTime.Now.Ticks;
        }

        protected override string GetTitle()
        {
            return Strings.DashboardTitle;
        }

        override protected void OnAppearing()
        {
            base.OnAppearing();
            // If the page appears 4 s after STARTTIME, 40,000,000 < 100,000,000, so TIMEOUT is
            // true and nothing is requested. At 12 s it is false, so the clock restarts and
            // enabling Bluetooth is requested.
            TIMEOUT = System.DateTime.Now.Ticks - STARTTIME < DURATION;
            if (!TIMEOUT)
            {

                STARTTIME = System.DateTime.Now.Ticks;                
                _bleManager.RequestEnableBluetooth(null);

            }
            

            // The header menu is closed every time the page comes back into view.
            _headerBar.HideMenu();
            // Not awaited: the method is async void, so OnAppearing returns before the permission
            // check finishes.
            RequestStoragePermission();
           
        }

        /// <summary>
        ///     Instantiates <see cref="BaseComponent" /> contained by this page.
        ///     Also sets the actions triggered by gestures on those components.
        /// </summary>
        protected override void InitializeComponents()
        {
            _image = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 500,
                Children =
                {
                    new Xamarin.Forms.Image()
                    {
                        Aspect = Aspect.AspectFit,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Source = ResourceProvider.GetInstance().GetImageSourceFromRes("APP_Projekte_2000x900pix.png")
                    },
                    new Label
                    {
                        VerticalOptions = LayoutOptions.End,
                        Text = "Testlbel"
                    }
                }

            };
            _projectCard = new DasboardPanel
            {
                TextBlack = Strings.DashboardPanelProjectBlack,
                TextRed = Strings.DashboardPanelProjectRed,
                Image = ResourceProvider.GetInstance().GetImageFromRes("APP_Projekte_2000x900pix.png")
            };
            _devicesCard = new DasboardPanel
            {
                TextBlack = Strings.DashboardPanelProductBlack,
                TextRed = Strings.DashboardPanelProductRed,
                Image = ResourceProvider.GetInstance().GetImageFromRes("APP_Produkte_2000x900pix.png")
            };
            _headerBar = new DashboardBar();


            // The four legal and contact entries each open a WebContentPage; the fifth entry opens
            // the options page.
            DashboardBarItem agbItem = new DashboardBarItem { Text = Strings.AGB };
            _headerBar.AddMenuContent(agbItem);
            DashboardBarItem contactItem = new DashboardBarItem { Text = Strings.ContactForm };
            _headerBar.AddMenuContent(contactItem);
            DashboardBarItem regulationsItem = new DashboardBarItem { Text = Strings.Regulations };
            _headerBar.AddMenuContent(regulationsItem);
            DashboardBarItem disclaimerItem = new DashboardBarItem { Text = Strings.Disclaimer };
            _headerBar.AddMenuContent(disclaimerItem);
            DashboardBarItem optionsItem = new DashboardBarItem { Text = Strings.Options };
            _headerBar.AddMenuContent(optionsItem);
            


            agbItem.SetOnTapListener(new OnTapListener(() => {
                // GetInstance receives the WebContentPage type and an argument array that holds
                // the entry's title string and the address to load.
                _navigationListener.ChangePage(BaseContentPage.GetInstance(typeof(WebContentPage), new object[] { Strings.AGB, "https://www.manufacturer.example/legalnavigation/agb/" }), true);
            }));
            contactItem.SetOnTapListener(new OnTapListener(() => {
                _navigationListener.ChangePage(BaseContentPage.GetInstance(typeof(WebContentPage), new object[] { Strings.ContactForm, "https://www.manufacturer.example/kontakt/" }), true);
            }));
            regulationsItem.SetOnTapListener(new OnTapListener(() => {
                _navigationListener.ChangePage(BaseContentPage.GetInstance(typeof(WebContentPage), new object[] { Strings.Regulations, "https://www.manufacturer.example/legalnavigation/datenschutzbestimmungen/" }), true);
            }));
            disclaimerItem.SetOnTapListener(new OnTapListener(() => {
                _navigationListener.ChangePage(BaseContentPage.GetInstance(typeof(WebContentPage), new object[] { Strings.Disclaimer, "https://www.manufacturer.example/legalnavigation/impressum/" }), true);
            }));

            optionsItem.SetOnTapListener(new OnTapListener(() => {
                _navigationListener.ChangePage(BaseContentPage.GetInstance(typeof(OptionsPage)), true);
                
            }));
            // The header bar reports menu toggles back to this page through OnToggle.
            _headerBar.SetToggleCallback(this);

        }

        /// <summary>
        ///     Add <see cref="BaseComponent" /> to the main layout.
        ///     Also notifies of any changes to be made because of adding components to the layout.
        /// </summary>
        protected override void BuildView()
        {
            // Hides the shared action bar; the dashboard's own header bar is the first child of
            // the layout below.
            _showActionBar = false;

            var content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                   
                    _headerBar,
                    _projectCard,
                    _devicesCard

                }
            };

            Content = WrapInViewContainer(content, true);

        }


        public override void DeviceConnected(Bridge bridge)
        {
            // Relies on _bridgeItem, which InitializeBottomBar creates.
            _bridgeItem.SetTitle(bridge.name);
        }

        public override void DeviceDisconnected()
        {
            // Base handling runs first, then the item falls back to the no-connection text.
            base.DeviceDisconnected();
            _bridgeItem.SetTitle(Strings.NoConnection);
        }


        protected override void InitializeBottomBar()
        {

            // The starting title shows a bridge that is already connected when the bar is built,
            // because DeviceConnected only updates it on later connections.
            _bridgeItem = new BottomBarItem(_resProvider.GetSvgImageFromRes("ic_bridge.svg"),
                _bleManager.bridge != null ? _bleManager.bridge.name : Strings.NoConnection);
            _bottomBar.AddItem(_bridgeItem);
        }


        /// <summary>
        /// Uses _projectCard, _devicesCard and _bridgeItem, so it depends on InitializeComponents
        /// and InitializeBottomBar having created them first.
        /// </summary>
        protected override void InitializeGestureCallbacks()
        {
            _projectCard.SetOnTapListener(new OnTapListener(
                () => {
                    _navigationListener.ChangePage(GetInstance(typeof(ProjectListPage)), true);
                }));

            _devicesCard.SetOnTapListener(new OnTapListener(() =>
            {
                // No animation flag is passed, so ChangePage uses its default animated push.
                _navigationListener.ChangePage(GetInstance(typeof(DeviceListPage)));
            }
            ));

            _bridgeItem.SetOnTapListener(new OnTapListener(() =>
            {
                // The choice is made at tap time: the preference page opens when a bridge is
                // connected, and the bridge list opens otherwise.
                var nextPage = _bleManager.bridge != null ? GetInstance(typeof(BridgePreferencePage)) : GetInstance(typeof(BridgeListPage));
                _navigationListener.ChangePage(nextPage);
            }));
        }

        private void CallUpdateTest()
        {
            FirmwareManager.Instance.checkForNewFirmware();
        }

        public void OnToggle(bool state = false)
        {
        }

        private async void RequestStoragePermission()
        {
            // Exceptions from the permission plugin or the alert are swallowed here, because
            // callers of an async void method cannot observe them.
            try
            {
                // Checks first, so the user is only prompted when storage access is not already
                // granted.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    var results =
                        await CrossPermissions.Current
                            .RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                    // If the result dictionary has no storage entry, the status from the first
                    // check is kept.
                    if (results.ContainsKey(Plugin.Permissions.Abstractions.Permission.Storage))
                        status = results[Plugin.Permissions.Abstractions.Permission.Storage];
                }

                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                }
                else
                {
                    // Any status other than Granted shows an alert and then pops every open popup.
                    await DisplayAlert(Strings.CameraAlertTitle, Strings.CameraAlertContent, Strings.OK);
                    await PopupNavigation.Instance.PopAllAsync();
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
