/*
 * Shows a web page for a given title and URL, with a spinning activity indicator until the web
 * view reports that navigation has finished. Both views share one grid cell. The web view stays
 * hidden until WebsiteLoaded sizes it, hides the indicator and shows the page.
 */
using System;
using BridgeApp.Resources.Values;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace BridgeApp.View.Pages
{
    // Displays the webcontent.
    public class WebContentPage : BaseContentPage
    {
        private string _title;
        private string _url;

        private WebView _webView;

        private ActivityIndicator _progress;

        public WebContentPage(string title, string url) : base(true)
        {
            _title = title;
            _url = url;
            RunLifeCycle();
        }
        
        protected override void BuildView()
        {
            var grid = new Grid
            {
                Children =
                {
                    _progress,
                    _webView,
                }
            };

            Content = WrapInViewContainer(grid, false);
        }

        protected override string GetTitle()
        {
            return _title;
        }

        protected override void InitializeBottomBar()
        {
            DefaultBottomBarInitialization();
        }

        protected override void InitializeComponents()
        {
            _progress = new ActivityIndicator
            {
                Color = _resProvider.GetColor(Colors.OBDAVORed),
                IsRunning = true
            };
            
            _webView = new WebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                // Render the webpage and load it.
                Source = _url,
                IsVisible = false
            };

            _webView.Navigated += WebsiteLoaded;
        }

        private void WebsiteLoaded(object sender, EventArgs e)
        {
            // Sizes the view to the full screen width and to the screen height minus the action
            // bar height.
            _webView.WidthRequest = _resProvider.ScreenWidth;
            _webView.HeightRequest = _resProvider.ScreenHeight - _resProvider.GetDimen(Dimensions.ActionBarHeight);
            _progress.IsVisible = false;

            _webView.IsVisible = true;
        }

        // Prevent the same webpage from being opened twice.
        public override bool IsMultiInstanceEnabled(params object[] comparables)
        {
            // Another instance is allowed when no comparables are given or the first one differs
            // from this page's title; the same title returns false.
            return comparables == null || !comparables[0].Equals(_title);
        }

        protected override void InitializeGestureCallbacks() 
        {
            
        }
    }
}
