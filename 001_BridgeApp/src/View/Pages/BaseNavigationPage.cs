/*
 * Wraps the app's page stack in a Xamarin.Forms NavigationPage that hands itself to each page it
 * shows as that page's navigation listener, so pages ask for moves through ChangePage instead of
 * pushing directly. A single flag is cleared when ChangePage starts a push and set again by the
 * Pushed event, so requests that arrive while that push is still running are dropped. Dialogs go
 * through the Rg.Plugins popup stack. Back presses and back requests pop one page, or can first
 * unwind the stack to the root.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

using Colors = BridgeApp.Resources.Values.Colors;
using Strings = BridgeApp.Resources.Values.Strings;

namespace BridgeApp.View.Pages
{
    /// <summary>
    ///     The stack  <c>NavigationStack</c> is used for any page navigation stack management.
    ///     Calls are intercepted to check for duplicate pages & if there is an ongoing change in progress. If either of the
    ///     conditions are met the request is dropped.
    /// </summary>
    public class BaseNavigationPage : NavigationPage, IPageNavigation
    {
        private BaseContentPage _page;
        /// <summary>
        /// False only between a ChangePage push and the Pushed event that follows it; while it is
        /// false, ChangePage ignores new requests.
        /// </summary>
        private bool _navigationCompleted;

        public BaseNavigationPage(BaseContentPage contentPage) : base()
        {
            _navigationCompleted = true;
            Pushed += StackModified;
            BarBackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.OBDAVORed);
            NavigationPage.SetHasNavigationBar(contentPage, false);
            _page = contentPage;
            // The first page becomes the root of the stack; this push is not awaited.
            PushAsync(contentPage, true);
            contentPage.SetNavigationListener(this);
        }

        private void StackModified(object sender, NavigationEventArgs e)
        {
            _navigationCompleted = true;
            _page.IsVisible = true;
            _page.Focus();
        }

        public bool ChangePage(BaseContentPage contentPage, bool animated = true)
        {
            if (contentPage != null)
            {
                if (_navigationCompleted)
                {
                    if (contentPage.Parent != null)
                    {
                        contentPage.Parent = null;
                    }

                    // Checks against the current top of the stack, so asking for the page already
                    // shown does nothing; the method returns true whether or not a push happened.
                    _page = (BaseContentPage) Navigation.NavigationStack[Navigation.NavigationStack.Count - 1];
                    if (!contentPage.Equals(_page) )
                    {
                        NavigationPage.SetHasNavigationBar(contentPage, false);
                        _navigationCompleted = false;
                        contentPage.SetNavigationListener(this);
                        // Not awaited; the flag stays false until the Pushed event reaches
                        // StackModified.
                        Navigation.PushAsync(contentPage, animated);
                    }
                }

            }
            else
            {
                throw new Exception("The ContentPage is null");
            }

            return true;
        }


        public async Task<bool> DisplayModalDialog(PopupPage modalDialog)
        {
            // Pushes when the dialog is non-null and the popup stack is either empty or has a
            // different page at index 0; in any other case it throws.
            if (modalDialog != null && (PopupNavigation.Instance.PopupStack.Count > 0 && !PopupNavigation.Instance.PopupStack[0].Equals(modalDialog) || PopupNavigation.Instance.PopupStack.Count == 0))
            {
                await PopupNavigation.Instance.PushAsync(modalDialog);
            }
            else
            {
                throw new Exception("The DialogPage is null");
            }

            return true;
        }


        public void OnSearchTap()
        {
            if (_page == null)
            {
                return;
            }

            NavigationPage.SetHasNavigationBar(_page, false);
        }


        public async void OnNavigateBack(bool callHome)
        {
            if (callHome)
            {
                // i is the number of pages between the root and the top. Removing the
                // second-to-last entry i times leaves only the root and the top, so the pop below
                // lands on the root. With five pages A to E, i is 3: D, C and B are removed, then
                // E is popped.
                for (int i = Navigation.NavigationStack.Count - 2, j = 0; (j < i); j++)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
            }

            await Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            OnNavigateBack(false);
            // Returning true marks the hardware back press as handled, so only the single pop in
            // OnNavigateBack runs.
            return true;
        }


    }
}
