/*
 * Builds a modal popup with a title, a text entry prefilled with originalText, and Cancel and OK
 * buttons. OK hands the entry's current text to the success callback, and Cancel calls deny with
 * no value. Tapping outside the frame is ignored, so the user has to choose one of the two
 * buttons.
 */
using System;
using BridgeApp.Resources.Values;
using BridgeApp.View.Controls;
using BridgeApp.View.Pages;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using BridgeApp.Resources;
using BridgeApp.Service;

namespace BridgeApp.View.DialogPages
{
    class TextInputDialog : PopupPage
    {

        /// <summary>
        /// Stays null until SetNavigationListener is called.
        /// </summary>
        IPageNavigation _navigationListener;

        INotificationService _notificationService;


        /// <summary>
        /// Created after the click handlers are attached. The OK handler reads this field only when
        /// clicked, which is after construction, so it always sees the entry.
        /// </summary>
        private StyleableEntry textInput;

        public TextInputDialog(string title, Action<string> success, Action deny, string originalText = "")
        {
            _notificationService = DependencyService.Get<INotificationService>();
            // Device.OnPlatform takes iOS, Android and Windows Phone values in that order, so the
            // label gets three spaces of padding on each side on Windows Phone only.
            Button okButton = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Text = Device.OnPlatform<string>(string.Empty, string.Empty, "   ") + Strings.OK + Device.OnPlatform<string>(string.Empty, string.Empty, "   "),
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.OBDAVORed),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                WidthRequest = 50
        };
            Button buttonDeny = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = Device.OnPlatform<string>(string.Empty, string.Empty, "   ") + Strings.Cancel + Device.OnPlatform<string>(string.Empty, string.Empty, "   "),
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.IconGray),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite)
            };

            // Passes the text as it is at the moment of the click, so any edits the user made are
            // included. An empty entry passes an empty string.
            okButton.Clicked += (s, e) =>
            {
                success.Invoke(textInput.Text);
            };

            buttonDeny.Clicked += (s, e) =>
            {
                deny.Invoke();
            };

            textInput = new StyleableEntry { Text = originalText, Mode = StyleableEntry.StyleMode.Red };

            // The bottom padding is zero so the button row sits on the frame's lower edge.
            Frame frame = new Frame
            {
                Padding = new Thickness(24, 24, 24, 0),
                WidthRequest = 200,
                OutlineColor = ResourceProvider.GetInstance().GetColor(Colors.FrameShadow),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HasShadow = false,
                InputTransparent = ResourceProvider.Android


            };

            StackLayout layout = new StackLayout { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent };

            layout.Children.Add(new Label
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = title,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
                Margin = new Thickness(0, 0, 0, 16)
            });

            layout.Children.Add(textInput);

            // The row is right-aligned and holds Cancel to the left of OK.
            layout.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Children =
                {
                    buttonDeny,
                    okButton
                }
             });

            frame.Content = layout;

            Content = frame;

        }

        public void SetNavigationListener(IPageNavigation navigationListener)
        {
            _navigationListener = navigationListener;
        }

        /// <summary>
        /// Returning false tells the popup library not to close the dialog when the dimmed
        /// background is tapped.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }

    }
}
