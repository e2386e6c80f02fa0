/*
 * Builds a page that searches products by text and hands a tapped result back to a caller.
 * GetInstance reuses one shared page and replaces its callback on every call. The search button
 * and the entry's Completed event both call buttonClicked. When the device is connected and no
 * search is running, buttonClicked runs ProductSearch.Search on a background task; the result
 * callback stores the list and refreshes the ListView on the main thread. Tapping an item passes
 * it to the callback and navigates back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;

using BridgeApp.View.Controls;
using BridgeApp.View.ItemTemplates;
using BridgeApp.PIMService;
using BridgeApp.Resources.Values;

using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using BridgeApp.Model;
using Device = BridgeApp.Model.Device;

namespace BridgeApp.View.Pages
{
    public class ProductSearchPage : BaseContentPage
    {
        public interface ProductSearchedCallback
        {
            void OnProductSearched(Device result);
        }
        /// <summary>
        /// Single shared page returned by GetInstance.
        /// </summary>
        private static ProductSearchPage _instance;
        private ProductSearchedCallback _callback;
        private Button _button;
        private ListView _resultList;

        private List<Device> _results;
        private StyleableEntry _entry;
        /// <summary>
        /// Set while a search runs so buttonClicked ignores further requests; cleared in the search
        /// result callback.
        /// </summary>
        private bool isSearching;

        public static ProductSearchPage GetInstance(ProductSearchedCallback callback)
        {
            if (_instance == null)
            {
                _instance = new ProductSearchPage(callback);
            }
            // Every call replaces the callback, so only the latest caller receives the selected
            // device.
            _instance._callback = callback;
            return _instance;
        }
        private ProductSearchPage(ProductSearchedCallback callback) : base(false)
        {
            _callback = callback;
        }

        protected override void BuildView()
        {
            _entry = new StyleableEntry()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = Strings.SearchPlaceholder,
                PlaceholderColor = ResourceProvider.GetInstance().GetColor(Colors.PrimaryTextColor).MultiplyAlpha(0.25),
                Mode = StyleableEntry.StyleMode.Red,
            };
            // Pressing return in the entry starts the same search as the button.
            _entry.Completed += (s, e) =>
            {
                buttonClicked();
            };
            Label productLabel = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = _resProvider.GetColor(Colors.SolidBlack),
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(4, 0, 4, 0),
                Text = Strings.ProductName + ":"
            };

            Label orderNumberLabel = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = _resProvider.GetColor(Colors.SolidBlack),
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 12,
                Margin = new Thickness(4, 0, 4, 0),
                Text = Strings.ProductOrderNumber + ":"
            };

            StackLayout labelStack = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(4, 0, 4, 0),
                Children = { productLabel, orderNumberLabel }
            };
            ScrollViewEnabled = false;
            // Height is fixed at screen height minus 96 minus the action bar height; for example,
            // an 800 screen with a 56 bar gives 648. On iOS the frame has no margin, elsewhere it
            // has 16 at the sides and 48 on top.
            Frame frame = new Frame()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = _resProvider.GetColor(Colors.SolidWhite),
                HasShadow = false,
                OutlineColor = _resProvider.GetColor(Colors.FrameShadow),
                Padding = Padding = 0,
                CornerRadius = 0,
                Margin = ResourceProvider.iOS ? new Thickness(0) : new Thickness(16, 48, 16, 0),
                InputTransparent = ResourceProvider.Android,
                HeightRequest = _resProvider.ScreenHeight - 96 - _resProvider.GetDimen(Dimensions.ActionBarHeight),
                Content = new StackLayout()
                {
                    Spacing = 0,
                    Margin = 1,
                    Children =
                    {
                        new StackLayout()
                        {
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Orientation = StackOrientation.Horizontal,
                            Margin = 16,
                            Children =
                            {
                                _entry,
                                _button
                            }
                        },
                        _resultList
                    }
                }
            };
            Content = WrapInViewContainer(frame);
        }

        private void refreshlist()
        {
            // Swaps in the new results and stops the refresh indicator started in buttonClicked.
            _resultList.ItemsSource = _results;
            _resultList.EndRefresh();
        }

        protected override string GetTitle()
        {
            return Strings.ProductSearch;
        }

        protected override void InitializeBottomBar()
        {
            DefaultBottomBarInitialization();
        }

        protected override void InitializeComponents()
        {
            _results = new List<Device>();
            // The button and list are built here because BuildView places them in the layout.
            _button = new Button()
            {
                Text = Strings.SearchButton,
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.SolidWhite),
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidRed),
            };
            _button.Clicked += (s, e) =>
            {
                buttonClicked();
            };
            _resultList = new DefaultListView(ListViewCachingStrategy.RecycleElement);
            _resultList.ItemTemplate = new SearchItemTemplate().GetTemplate();
        }
        /// <summary>
        /// A tapped item that is not a Device arrives as null and is still passed on; with no
        /// callback set, the tap does nothing and the page stays open.
        /// </summary>
        void OnDeviceSelected(object sender, ItemTappedEventArgs e)
        {
            Device device = e.Item as Device;
            if (_callback != null)
            {
                _callback.OnProductSearched(device);
                _navigationListener.OnNavigateBack();
            }
        }
        protected override void InitializeGestureCallbacks()
        {
            // Removing before adding keeps exactly one handler if this runs again on the reused
            // instance, so a tap is not reported twice; removing a handler that is not attached
            // does nothing.
            _resultList.ItemTapped -= OnDeviceSelected;
            _resultList.ItemTapped += OnDeviceSelected;
        }
        void buttonClicked()
        {
            // A second request while a search runs is dropped, not queued.
            if (isSearching)
            {
                return;
            }
            else if (CrossConnectivity.Current.IsConnected)
            {
                isSearching = true;
                _resultList.BeginRefresh();
                // The search runs on a background task and reports its list through the callback.
                Task.Run(() =>
                {
                    ProductSearch.Search(_entry.Text, results =>
                    {
                        _results = results;
                        // Device here means the model type, so the Xamarin.Forms class is named in
                        // full to move the list update onto the main thread.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            refreshlist();
                        });
                        // Reset in the callback after the UI update is only scheduled, so a new
                        // search may start before the list has refreshed.
                        isSearching = false;
                    });
                });
            }
            else
            {
                // When offline, no search is attempted; the alert is shown without awaiting it.
                DisplayAlert(Strings.NoInternetConnection, Strings.ConnectionRequiredSearch, Strings.OK);
            }
        }
        void OnSearchRequested(object s, EventArgs e)
        {
            buttonClicked();
        }
    }
}
