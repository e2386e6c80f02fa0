/*
 * Drives a header bar whose burger image opens and closes a drop-down menu frame. The frame starts
 * hidden, and every state change ends with UpdateIcon so the burger image matches the frame's
 * visibility.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridgeApp.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardBar : ContentView
    {
        /// <summary>
        /// Only one listener is held; SetToggleCallback replaces it, and while it is null, toggles
        /// go unreported.
        /// </summary>
        ToggleCallback _toggleCallback;

        public interface ToggleCallback
        {
            void OnToggle(bool state = false);
        }

        public DashboardBar()
        {
            InitializeComponent();
            // Only Android drops the status spacer; other platforms keep it above the bar.
            if (ResourceProvider.Android)
                Wrapper.Children.Remove(iOSStatus);
            MenuFrame.IsVisible = false;
            Menu.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ToggleMenu()) });
        }

        public void SetToggleCallback(ToggleCallback callback)
        {
            _toggleCallback = callback;
        }

        public void ToggleMenu()
        {
            MenuFrame.IsVisible = !MenuFrame.IsVisible;
            // The listener gets the state after the flip, so true means the menu has just opened.
            _toggleCallback?.OnToggle(MenuFrame.IsVisible);
            UpdateIcon();
        }

        private void UpdateIcon()
        {
            if (MenuFrame.IsVisible)
                Menu.Source = ResourceProvider.GetInstance().GetSvgImageFromRes("ic_burger_close.svg");
            else
                Menu.Source = ResourceProvider.GetInstance().GetSvgImageFromRes("ic_burger_open.svg");
        }

        public void HideMenu()
        {
            // Unlike ToggleMenu, this method and ShowMenu never notify the listener.
            MenuFrame.IsVisible = false;
            UpdateIcon();
        }

        public void ShowMenu()
        {
            MenuFrame.IsVisible = true;
            UpdateIcon();
        }

        public void AddMenuContent(Xamarin.Forms.View content)
        {
            MenuContainer.Children.Add(content);
        }
    }
}
