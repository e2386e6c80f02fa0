/*
 * Shows the locally stored devices in a searchable list and adds new ones from a barcode scan or a
 * product search. InitializeComponents creates the list, the empty-state label and three floating
 * buttons; BuildView arranges them and must run after it, because it places those same fields.
 * Scan results and search results both go through ProcessDevice. That method skips duplicates by
 * definition, stores the device with its attribute rows and links, and reloads the list. When the
 * bundle sets FROM_PROJECT, tapping a device returns it through the bundle's callback and goes
 * back. Otherwise the tap opens DeviceDetailPage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BridgeApp.Database;
using BridgeApp.Model;
using static BridgeApp.Model.Bundle;
using BridgeApp.Model.RelationModel;
using BridgeApp.PIMService;
using BridgeApp.Resources.Values;
using BridgeApp.Utils;
using BridgeApp.View.DialogPages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Device = BridgeApp.Model.Device;
namespace BridgeApp.View.Pages
{
    public class DeviceListPage : BaseContentPage, BarcodeScannedCallback, ProductSearchPage.ProductSearchedCallback
    {
        private DBConnector<Device> connector = DBConnector<Device>.GetInstance();
        private ObservableCollectionFast<Device> _devices = new ObservableCollectionFast<Device>();
        private Controls.FloatingActionButton _fab;
        private Controls.FloatingActionButton _fabScan;
        private Controls.FloatingActionButton _fabSearch;
        private ListView _devicesList;
        private Label _emptyView;
        public static readonly string FROM_PROJECT = "FROM_PROJECT";
        private Controls.CustomSearchBar _searchBar;

        /// <summary>
        /// Read from the bundle on every OnAppearing; it decides whether a tapped or added device
        /// goes back to the caller or is handled on this page.
        /// </summary>
        private bool _fromProject;

        public DeviceListPage() : base(false)
        { }

        protected override void OnAppearing()
        {
            // Without a bundle the page behaves as a standalone list, and any callback left from
            // an earlier bundle is kept.
            if (_bundle != null)
            {
                _fromProject = _bundle.Get<bool>(FROM_PROJECT);
                callback = _bundle.Get<Callback<Device>>(BridgeApp.Model.Bundle.CALLBACK_KEY);
            }
            else
            {
                _fromProject = false;
            }
            // Each time the page appears, the button menu starts collapsed: the two secondary
            // buttons are hidden and the main button shows the add icon.
            _fabScan.IsVisible = false;
            _fabSearch.IsVisible = false;
            _fab.Icon = _resProvider.GetSvgImageFromRes("ic_fab_add.svg");
            base.OnAppearing();
        }

        protected override void BuildView()
        {
            // Three equal star columns hold search, scan and add, left to right, in one
            // auto-height row.
            Grid fabs = new Grid()
            {
                ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star) },
                },
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition() { Height = GridLength.Auto }
                },
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            fabs.Children.Add(_fabSearch, 0, 0);
            fabs.Children.Add(_fabScan, 1, 0);
            fabs.Children.Add(_fab, 2, 0);
            _devicesList.ItemsSource = _devices;

            ScrollViewEnabled = false;
            Frame devicesFrame = new Frame()
            {
                BackgroundColor = _resProvider.GetColor(Colors.SolidWhite),
                OutlineColor = _resProvider.GetColor(Colors.FrameShadow),
                CornerRadius = 0,
                Padding = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                Margin = ResourceProvider.iOS
                    ? 0
                    : new Thickness(16, 48, 16, 0),
                InputTransparent = ResourceProvider.Android,
                Content = new StackLayout()
                {
                    Children =
                        {
                            new Grid()
                            {
                                // The list and the empty label share one grid cell, so the label
                                // is drawn over the list area rather than beside it.
                                Children =
                                {
                                    _devicesList,
                                    _emptyView
                                }
                            },
                            fabs
                        },
                    Spacing = 0,
                    Margin = 1
                }
            };


            Content = WrapInViewContainer(devicesFrame, true);
        }

        protected override string GetTitle()
        {
            return Strings.Devices;
        }

        protected override void InitializeBottomBar()
        {
            DefaultBottomBarInitialization();
        }

        protected override void InitializeOptionsMenu()
        {
            _searchBar = new Controls.CustomSearchBar();
            // Every text change in the action-bar search bar goes to OnFilter.
            _searchBar.OnFilter += OnFilter;
            _actionBar.AddActionBarItem(_searchBar);
        }

        private bool isFiltering = false;
        // The text typed last; a filter that ran for an older text runs again for it.
        private string filterText;
        private void OnFilter(object sender, TextChangedEventArgs e)
        {
            filterText = e.NewTextValue;
            // The posted work checks isFiltering, so at most one query fills _devices at a time; a
            // call that arrives during a query only updates filterText.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                if (!isFiltering)
                {
                    isFiltering = true;
                    // A null text or one shorter than two characters shows the full table. From
                    // two characters on, rows whose name contains the text in any letter case are
                    // shown. For example, "a" shows all rows and "ab" filters.
                    if ((e.NewTextValue?.Length ?? 0) < 2)
                    {
                        _devices.Clear();
                        List<Device> list = (await connector.Connection.Table<Device>().ToListAsync());
                        list.Reverse();
                        _devices.AddRange(list);
                    }
                    else
                    {
                        _devices.Clear();
                        List<Device> list = (await connector.Connection.Table<Device>()
                        .Where(p => p.name.ToLower().Contains(e.NewTextValue.ToLower()))
                        .ToListAsync());
                        list.Reverse();
                        _devices.AddRange(list);
                    }
                    isFiltering = false;
                    // Example: the user types "ab" and then "abc" while the "ab" query runs. The
                    // second call only stores "abc". When "ab" finishes, the texts differ, so
                    // OnFilter runs again with "abc" as the new value.
                    if (filterText != e.NewTextValue)
                        OnFilter(sender, new TextChangedEventArgs(e.NewTextValue, filterText));
                }
            });
        }

        /// <summary>
        /// Reloads _devices from the whole table, reversed from the query's order, the same order
        /// OnFilter uses for short text. The result is always true.
        /// </summary>
        private async Task<bool> RefreshList(bool indicate = true)
        {
            _devices.Clear();
            List<Device> list = await connector.Connection.Table<Device>().ToListAsync();
            list.Reverse();
            _devices.AddRange(list);
            return true;
        }

        public override bool OnNavigateBack(bool callHome = false)
        {
            // While the search bar is open, back closes it first and does not leave the page
            // through the base navigation.
            if (_searchBar.IsActive)
            {
                _searchBar.ToggleSearchBar();
                return OnBackButtonPressed();
            }
            else
            {
                return base.OnNavigateBack(callHome);
            }
        }

        protected override void InitializeComponents()
        {
            // The list height is the screen height less a fixed 192 and less the action bar
            // height.
            _devicesList = new Controls.DefaultListView(ListViewCachingStrategy.RecycleElement)
            {
                HeightRequest = _resProvider.ScreenHeight - 192 - _resProvider.GetDimen(Dimensions.ActionBarHeight)
            };
            ItemTemplates.DeviceItemTemplate template = new ItemTemplates.DeviceItemTemplate();
            // A long press on a row asks to delete it, and a tap selects it; both handlers get the
            // row's cell.
            template.OnLongPress += OnDeleteDevice;
            template.OnTap += OnDeviceSelected;
            _devicesList.ItemTemplate = template.GetTemplate();
            // The empty label is updated only when rows appear or disappear on screen, and it
            // follows the count of _devices.
            _devicesList.ItemAppearing += CollectionChanged;
            _devicesList.ItemDisappearing += CollectionChanged;
            // This call is not awaited, so the list fills when the query completes, after the rest
            // of this method has run.
            RefreshList(false);
            _emptyView = new Label()
            {
                Text = string.Format(Strings.EmptyText, Strings.Devices),
                TextColor = _resProvider.GetColor(Colors.PrimaryTextColor),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 8)
            };
            _fab = new Controls.FloatingActionButton()
            {
                Title = Strings.AddProduct,
                Icon = _resProvider.GetSvgImageFromRes("ic_fab_add.svg")
            };
            _fabScan = new Controls.FloatingActionButton()
            {
                Title = Strings.ScanQR,
                Icon = _resProvider.GetSvgImageFromRes("ic_fab_barcode.svg"),
                IsVisible = false
            };
            _fabSearch = new Controls.FloatingActionButton()
            {
                Title = Strings.SearchButton,
                Icon = _resProvider.GetSvgImageFromRes("ic_fab_search.svg"),
                IsVisible = false
            };
            // The main button opens and closes the menu. Both secondary buttons flip together, and
            // its icon becomes close while they show. Example: a hidden scan button becomes
            // visible, so the close icon is set.
            _fab.SetOnTapListener(new Controls.OnTapListener(() => {
                _fabScan.IsVisible = !_fabScan.IsVisible;
                _fabSearch.IsVisible = !_fabSearch.IsVisible;
                _fab.Icon = _fabScan.IsVisible ?
                    _resProvider.GetSvgImageFromRes("ic_fab_close.svg")
                    : _resProvider.GetSvgImageFromRes("ic_fab_add.svg");
            }));
            _fabScan.SetOnTapListener(new Controls.OnTapListener(() =>
            {
                // This page is passed as the BarcodeScannedCallback, so the scanner's result
                // arrives in OnBarcodeScanned.
                _navigationListener.DisplayModalDialog(BarcodeScanPage.GetInstance(this));
            }));
            _fabSearch.SetOnTapListener(new Controls.OnTapListener(() =>
            {
                // This page is passed as the ProductSearchedCallback, so the chosen product
                // arrives in OnProductSearched.
                _navigationListener.ChangePage(ProductSearchPage.GetInstance(this), true);
            }));
        }

        private void OnDeleteDevice(object cell)
        {
            long id = (cell as ViewCell)?.BindingContext is Device device
                ? device.id
                : BaseModel.NOID;
            string name = (cell as ViewCell)?.BindingContext is Device deviceCell
                ? deviceCell.name
                : string.Empty;
            // Negative ids and taps made while any popup is on the stack are ignored. This keeps a
            // second dialog from opening over the first.
            if (id < 0 || PopupNavigation.Instance.PopupStack.Count > 0)
            {
                return;
            }
            lock (_navigationListener)
            {
                var question = name + Strings.ProductDeleteQuestion;
                // If the localized question has a [product] placeholder, the name replaces it;
                // otherwise the name is put before the question.
                if (Strings.ProductDeleteQuestion.Contains("[product]")) {
                    question = Strings.ProductDeleteQuestion.Replace("[product]", name);
                }
                _navigationListener.DisplayModalDialog(new OkCancelDialog(question, async () =>
                {
                    // On confirm, the row is deleted by id and the list reloaded before the dialog
                    // closes and the short alert is shown.
                    await connector.Connection.DeleteAsync<Device>(id);
                    await RefreshList(true);
                    await PopupNavigation.Instance.PopAsync();
                    _notificationService.ShortAlert(name + Strings.ProductDeleted);
                }, async () =>
                {
                    await PopupNavigation.Instance.PopAsync();
                }));
            }

        }

        private void CollectionChanged(object sender, ItemVisibilityEventArgs e)
        {
            if (_devices.Count == 0)
            {
                _emptyView.IsVisible = true;
            }
            else
            {
                _emptyView.IsVisible = false;
            }
        }

        private async void OnDeviceSelected(object cell)
        {
            long id = (cell as ViewCell)?.BindingContext is Device device
                ? device.id
                : BaseModel.NOID;
            if (id < 0 || PopupNavigation.Instance.PopupStack.Count > 0)
            {
                return;
            }
            // The device is read again from the database by id, so the caller or the detail page
            // gets the stored row, not the cell's binding object.
            Device toSend = await connector.Connection.GetAsync<Device>(id);
            if (!_fromProject)
            {
                lock (_navigationListener)
                {
                    _navigationListener.ChangePage(new DeviceDetailPage(toSend), true);
                }
            }
            else
            {
                // In project mode the device goes to the bundle's callback, if any, and the page
                // navigates back.
                callback?.OnReturn(toSend);
                OnNavigateBack();
            }
        }

        protected override void InitializeGestureCallbacks()
        {
        }

        public async void OnBarcodeScanned(ZXing.Result result)
        {
            // The scanner popup is closed first, so the loading indicator or the alert appears on
            // its own.
            await PopupNavigation.Instance.PopAsync();
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                await _navigationListener.DisplayModalDialog(new LoadingIndicator(Strings.ProductRequestInProgress));
                await Task.Run(() =>
                {
                    // The GTIN lookup runs off the UI thread. Its callback closes the loading
                    // indicator on the main thread and passes the device, possibly null, to
                    // ProcessDevice.
                    ProductRequest.RequestFromGTIN(result.Text, (device) =>
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                        {
                            await PopupNavigation.Instance.PopAsync();
                        });
                        ProcessDevice(device);
                    });
                });
            }
            else
            {
                await DisplayAlert(Strings.NoInternetConnection, Strings.ConnectionRequiredScan, Strings.OK);
            }

        }

        /// <summary>
        /// A product from the search page goes through the same duplicate check and insert as a
        /// scanned one.
        /// </summary>
        public async void OnProductSearched(Device result)
        {
            ProcessDevice(result);
        }

        private void ProcessDevice(Device device)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                // A null device, such as a lookup that found nothing, adds nothing and shows no
                // message.
                if (device == null)
                {
                    return;
                }
                Device existing = null;
                // The duplicate lookup runs only when the table has rows. A device whose
                // definition equals an existing one is rejected with a short alert.
                if (await connector.Connection.Table<Device>().CountAsync() > 0)
                {
                    existing = await connector.Connection.Table<Device>()
                        .Where(d => d.definition.Equals(device.definition))
                        .FirstOrDefaultAsync();
                }
                if (existing != null)
                {
                    _notificationService.ShortAlert(Strings.ProductAlreadyExists);
                    return;
                }
                await connector.Connection.InsertAsync(device);
                // Each attribute is inserted, and then a relation row links the device's id to the
                // attribute's id. Both ids are read after their own insert.
                foreach (var svkey in device.attributes)
                {
                    await DBConnector<ResultSV>.GetInstance().Connection.InsertAsync(svkey);
                    SVDeviceRelation relation = new SVDeviceRelation();
                    relation.deviceId = device.id;
                    relation.showValueId = svkey.id;
                    await DBConnector<SVDeviceRelation>.GetInstance().Connection.InsertAsync(relation);
                }
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    if (!_fromProject)
                    {
                        // The list's refresh indicator is shown around the reload only when the
                        // page is not in project mode.
                        _devicesList.BeginRefresh();
                    }
                    await RefreshList(true);
                    if (!_fromProject)
                    {
                        _devicesList.EndRefresh();
                    }
                });
            });
        }
    }
}
