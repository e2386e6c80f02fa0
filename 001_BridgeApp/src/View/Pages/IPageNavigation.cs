/*
 * Navigation for pages: shows popup dialogs awaiting a Boolean, switches content pages, and
 * handles search and back taps.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;

namespace BridgeApp.View.Pages
{
    public interface IPageNavigation
    {
        Task<Boolean> DisplayModalDialog(PopupPage dialogPage);

        Boolean ChangePage(BaseContentPage contentPage, Boolean animated = true);

        void OnSearchTap();

        void OnNavigateBack(bool callHome = false);
    }
}
