/*
 * Shows a pull-to-refresh list of Bluetooth bridges found by scanning, and connects to the one the
 * user taps. On appearing it asks for location permission, then has _bleManager enable Bluetooth
 * and run a 15-second scan, and DeviceFound callbacks add each new bridge to the bound collection.
 * Scans and connects share one semaphore, so a connect waits for a running scan to release it. A
 * tap cancels the scan through the shared token source first, and a successful connection
 * navigates back.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BridgeApp.Model;
using BridgeApp.Resources.Values;
using BridgeApp.View.Controls;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace BridgeApp.View.Pages
{
    public class BridgeListPage : BaseContentPage
    {
        /// <summary>
        /// Bound as the list's ItemsSource, so adding a bridge here shows a new row at once.
        /// </summary>
        private ObservableCollection<Bridge> _bridges = new ObservableCollection<Bridge>();
        private ListView _bridgeList;
        private Label _emptyView;
        /// <summary>
        /// Set while a scan runs so that a pull-to-refresh does not start a second scan; the scan
        /// started on appearing sets it too.
        /// </summary>
        private bool _scanning;
        /// <summary>
        /// Has a count of one, so a scan and the start of a connect never hold it at the same time.
        /// </summary>
        private SemaphoreSlim bleScanConnect = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Replaced at each scan start; OnBridgeSelected cancels whichever source is current to end
        /// that scan early.
        /// </summary>
        private CancellationTokenSource _cancelationTokenSource;

        public BridgeListPage() : base(false)
        {
        }

        protected override void BuildView()
        {
            ScrollViewEnabled = false;

            // Relies on InitializeComponents having already created _bridgeList and _emptyView,
            // since both are placed into the grid here. With no row or column set, the grid puts
            // both in the same cell, so the empty label overlays the list.
            Frame mainFrame = new Frame
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                Padding = Padding = 0,
                BackgroundColor = _resProvider.GetColor(BridgeApp.Resources.Values.Colors.SolidWhite),
                OutlineColor = _resProvider.GetColor(BridgeApp.Resources.Values.Colors.FrameShadow),
                CornerRadius = 0,
                Margin = ResourceProvider.iOS ? new Thickness(0) : new Thickness(16d, 48d, 16d, 0d),
                InputTransparent = ResourceProvider.Android,
                Content = new StackLayout
                {
                    Spacing = 0,
                    Margin = 1,
                    Children =
                    {
                        new Grid
                        {
                            Children = {
                                _bridgeList,
                                _emptyView
                            }
                        }
                    }
                }
            };

            Content = WrapInViewContainer(mainFrame);
        }

        protected override string GetTitle()
        {
            return Strings.BLEScan;
        }

        protected override void InitializeBottomBar()
        {
            BottomBarItem homeButton = new BottomBarItem(_resProvider.GetSvgImageFromRes("ic_home.svg"), Strings.Home);
            homeButton.SetOnTapListener(new OnTapListener(() =>
            {
                OnNavigateBack();
            }));

            _bottomBar.AddItem(homeButton);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();



            
            #region activateLocation permision
            // Bluetooth is requested and a scan run only when permission is granted; on a denial,
            // RequestLocationPermission has already navigated back.
            if (await RequestLocationPermission())
            {
                _bleManager.RequestEnableBluetooth(async () =>
                {
                    // start scan bluetooth
                    _scanning = true;
                    await bleScanConnect.WaitAsync();
                    _cancelationTokenSource = new CancellationTokenSource();
                    // Stops the scan after 15000 ms, which is 15 seconds, unless a tap cancels it
                    // sooner.
                    _cancelationTokenSource.CancelAfter(15000);
                    await _bleManager.Scan(_cancelationTokenSource.Token);
                    bleScanConnect.Release();

                    _scanning = false;
                    
                });
            }

            #endregion
        }

        /// <summary>
        /// Returns true when location is granted, either already or after the prompt. Otherwise it
        /// shows an alert, leaves the page and returns false, and any exception also yields false.
        /// </summary>
        private async Task<bool> RequestLocationPermission()
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                if (status != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                    // If the request result has no location entry, the status stays as it was when
                    // checked.
                    if (results.ContainsKey(Permission.Location))
                        status = results[Permission.Location];
                }

                if (status == PermissionStatus.Granted)
                    return true;



                await DisplayAlert(Strings.LocationAlertTitle, Strings.LocationAlertContent, Strings.OK);
                OnNavigateBack(false);
            }
            catch (Exception ex)
            {

            }

            return false;
        }

        protected override void InitializeComponents()
        {
            // elements
            _bridgeList = new DefaultListView(ListViewCachingStrategy.RetainElement)
            {
                HeightRequest = _resProvider.ScreenHeight - 192
            };

            // Each row shows the bridge's name as its text and its mac as its detail, bound by
            // those property names.
            var dataTemplate = new DataTemplate(typeof(TextCell));
            dataTemplate.SetBinding(TextCell.TextProperty, "name");
            dataTemplate.SetBinding(TextCell.DetailProperty, "mac");

            _bridgeList.IsPullToRefreshEnabled = true;
            _bridgeList.Refreshing += async (s, e) =>
            {
                // A refresh pulled while a scan runs starts nothing here, so its spinner is then
                // ended by DeviceConnected or DeviceDisconnected calling EndRefresh.
                if (!_scanning)
                {
                    _scanning = true;
                    // start scan bluetooth
                    await bleScanConnect.WaitAsync();
                    _cancelationTokenSource = new CancellationTokenSource();
                    _cancelationTokenSource.CancelAfter(15000);
                    await _bleManager.Scan(_cancelationTokenSource.Token);
                    bleScanConnect.Release();
                    _scanning = false;

                    _bridgeList.IsRefreshing = false;
                }


            };

            _bridgeList.ItemTemplate = dataTemplate;
            _bridgeList.ItemTapped += OnBridgeSelected;
            // The empty label is re-evaluated whenever a row scrolls into or out of view, rather
            // than when the collection itself changes.
            _bridgeList.ItemAppearing += CollectionChanged;
            _bridgeList.ItemDisappearing += CollectionChanged;
            _bridgeList.ItemsSource = _bridges;

            _emptyView = new Label
            {
                Text = string.Format(Strings.EmptyText, Strings.Bridges),
                TextColor = _resProvider.GetColor(BridgeApp.Resources.Values.Colors.PrimaryTextColor),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0d, 8d)
            };
        }
        
        private async void OnBridgeSelected(object sender, ItemTappedEventArgs e)
        {
            // Cancelling ends the current scan, and the one-second delay gives it time to finish
            // before this waits on the semaphore that the scan releases. Connect is not awaited,
            // so the semaphore is freed as soon as that call returns.
            _cancelationTokenSource.Cancel();
            await Task.Delay(1000);
            await bleScanConnect.WaitAsync();
            _bleManager.Connect((Bridge)e?.Item);
            bleScanConnect.Release();
        }

        public override void DeviceConnected(Bridge bridge)
        {
            base.DeviceConnected(bridge);
            // Navigates back only while the page is still attached to a parent.
            if (Parent != null)
                OnNavigateBack(false);

            _bridgeList.EndRefresh();
        }

        public override void DeviceDisconnected()
        {
            base.DeviceDisconnected();
            _bridgeList.EndRefresh();
        }

        void CollectionChanged(object sender, ItemVisibilityEventArgs e)
        {
            // If collection empty, show empty view
            if (_bridges.Count == 0)
                _emptyView.IsVisible = true;
            else
                _emptyView.IsVisible = false;
        }

        void RefreshList(bool indicate = true)
        {

        }

        protected override void InitializeGestureCallbacks()
        {
        }

        /// <summary>
        /// The collection is not cleared between scans, so the guid check below is what keeps a
        /// rescan from listing the same bridge twice.
        /// </summary>
        public override void DeviceFound(Bridge bridge)
        {
            base.DeviceFound(bridge);

            if (bridge.name == null || bridge.mac == null || _bridges.Any(b => b.guid.Equals(bridge.guid)))
                return; //If bridge name or mac is null or bridge already exists - skip

            bridge.name = bridge.name == null ? "n/a" : bridge.name;

            _bridges.Add(bridge);
        }
    }
}
