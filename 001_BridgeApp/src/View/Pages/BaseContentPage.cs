/*
 * Gives app pages shared BLE notifications, an action bar, a bottom bar and a fixed build order.
 * The constructor registers the page as a BLE observer and, unless selfManaged, runs RunLifeCycle.
 * RunLifeCycle calls InitializeComponents, InitializeBottomBar, BuildView and then GetTitle.
 * WrapInViewContainer stacks the action bar, the page content (scrolling or not) and the bottom
 * bar. GetInstance keeps one cached page across all types and replaces it when another type, or a
 * multi-instance page, is requested. Connection events update the title of the bridge item in the
 * bottom bar.
 */
using System;
using System.Collections.Generic;
using BridgeApp.BLE;
using BridgeApp.Model;
using BridgeApp.Resources.Values;
using BridgeApp.Service;
using BridgeApp.View.Controls;
using Plugin.Connectivity;
using Xamarin.Forms;
using static BridgeApp.BLE.BLEManager;

namespace BridgeApp.View.Pages
{
    public abstract class BaseContentPage : ContentPage, ActionBar.ActionBarCallback, BLEObserver
	{
        protected INotificationService _notificationService = DependencyService.Get<INotificationService>();
		protected ResourceProvider _resProvider = ResourceProvider.GetInstance();
		protected BLEManager _bleManager = BLEManager.GetInstance();
        protected IPageNavigation _navigationListener;
        protected Bundle _bundle = null;
        protected Bundle.Callback<Model.Device> callback = null;

		protected bool _showActionBar { get; set; } = true;
        protected ActionBar _actionBar { get; private set; }
        protected BottomBar _bottomBar = new BottomBar();
        protected bool ScrollViewEnabled { get; set;} 
        protected const int _topMargin = 48;
        private bool _selfManaged;

		private static BaseContentPage _instance { get; set; }

        /// <summary>
        /// Only one page is cached across all types, so navigating A, then B, then A builds a new
        /// A. The args go to the cached page's IsMultiInstanceEnabled, which can force a fresh page
        /// even when the type matches.
        /// </summary>
        public static BaseContentPage GetInstance(Type type, Object[] args)
        {
			if (_instance == null || ! _instance.GetType().Equals(type) || _instance.IsMultiInstanceEnabled(args))
			{
				_instance = (BaseContentPage)Activator.CreateInstance(type, args);
			}
            return _instance;
        }

        public static BaseContentPage GetInstance(Type type)
        {
            if (_instance == null || !_instance.GetType().Equals(type) || _instance.IsMultiInstanceEnabled())
            {
				_instance = (BaseContentPage)Activator.CreateInstance(type);
			}
			return _instance;
        }

		public BaseContentPage(bool selfManaged = false)
		{
            _selfManaged = selfManaged;
			_bleManager.AddObserver(this);
			if (_actionBar == null)
			{
				_actionBar = new ActionBar();
				_actionBar.SetCallback(this);
			}
            if (!_selfManaged)
            {
                // This runs from the base constructor, so the abstract overrides execute before
                // the derived constructor body. Pages built with selfManaged must call
                // RunLifeCycle themselves once they are ready.
                RunLifeCycle();
            }
		}

        public void SetArguments(Bundle bundle)
        {
            _bundle = bundle;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Gesture callbacks are set up again on every appearance, not once at construction.
            InitializeGestureCallbacks();
        }
        
        protected void RunLifeCycle() 
		{
            // Reset to true before the abstract steps run, so InitializeComponents can still turn
            // scrolling off before BuildView wraps the content.
            ScrollViewEnabled = true;
            BackgroundColor = _resProvider.GetColor(Colors.AlmostWhite);
			InitializeComponents();
            InitializeBottomBar();
            BuildView();
			// The title is read last, so it can depend on anything set up in the earlier steps.
			_actionBar.Title = GetTitle();
        }

        protected abstract void InitializeGestureCallbacks();
        protected abstract string GetTitle();
        protected abstract void InitializeComponents();
        protected abstract void BuildView();
        protected abstract void InitializeBottomBar();

        public void SetNavigationListener(IPageNavigation listener)
        {
            _navigationListener = listener;
        }
        
        public virtual bool OnNavigateBack(bool callHome = false)
        {
            _navigationListener?.OnNavigateBack(callHome);
            return true;
        }

        protected virtual void InitializeOptionsMenu() {}

        public Xamarin.Forms.View WrapInViewContainer(Xamarin.Forms.View view, bool scroll = true)
        {
            Layout layout;

            if (scroll)
            {
                // Input passes through only on a platform other than iOS with ScrollViewEnabled
                // false. For example, on Android with scrolling disabled, the scroll view ignores
                // touches.
                layout = new ScrollView() { Padding = 0, VerticalOptions = LayoutOptions.StartAndExpand, InputTransparent = ResourceProvider.iOS || ScrollViewEnabled? false : true, Content = view };
            }
            else
            {
                layout = new StackLayout() { Padding = 0, VerticalOptions = LayoutOptions.StartAndExpand, Children = { view } };
            }

			// Visibility comes from _showActionBar at the moment of wrapping; changing it later
			// does not affect containers already built.
			var container = new StackLayout() { Spacing = 0, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, IsVisible = _showActionBar, Children = { _actionBar } };

			var headerView = new StackLayout() { Spacing = 0 };
			headerView.Children.Add(container);
			headerView.Children.Add(layout);
            headerView.Children.Add (new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = _resProvider.GetColor(Colors.SolidWhite), Children = { _bottomBar } });
            
			InitializeOptionsMenu();
            return headerView;
        }


        protected void DefaultBottomBarInitialization()
        {
            if (_bottomBar == null)
            {
                _bottomBar = new BottomBar();
            }
            List<BottomBarItem> items = new List<BottomBarItem>();

			_homeItem = new BottomBarItem(_resProvider.GetSvgImageFromRes("ic_home.svg"), Strings.Home);
			_homeItem.SetOnTapListener(new OnTapListener(() => {
				OnNavigateBack(true);
			}));

			// Shows the connected bridge name, or the no-connection text. DeviceConnected and
			// DeviceDisconnected update this title later.
			_bridgeItem = new BottomBarItem(_resProvider.GetSvgImageFromRes("ic_bridge.svg"), _bleManager.bridge != null ? _bleManager.bridge.name : Strings.NoConnection);
			_bridgeItem.SetOnTapListener(new OnTapListener(() =>
			{
				// Opens the bridge list when no bridge is connected, otherwise that bridge's
				// preferences, both through the shared GetInstance cache.
				BaseContentPage nextPage = _bleManager.bridge == null ? GetInstance(typeof(BridgeListPage)) : GetInstance(typeof(BridgePreferencePage));
				_navigationListener.ChangePage(nextPage, true);
			}));

			items.Add(_bridgeItem);
            items.Add(_homeItem);

			_bottomBar.AddItems(items);
        }

		public virtual bool IsMultiInstanceEnabled(params Object[] comparables) { return false; }

        public virtual void DeviceFound(Bridge bridge) {}
		public virtual void DeviceConnected(Bridge bridge) 
        {
            // Pages that never created a bridge item skip the title update through the
            // null-conditional call.
            _bridgeItem?.SetTitle(bridge.name);
        }
		public virtual void DeviceDisconnected() 
        {
            _bridgeItem?.SetTitle(Strings.NoConnection);
        }

        private BottomBarItem _bridgeItem;
        private BottomBarItem _homeItem;
	}
}
