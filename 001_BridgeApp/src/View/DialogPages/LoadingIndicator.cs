/*
 * Shows a popup card with a title and a spinning activity indicator, scaled in and out by
 * ScaleAnimation. Background taps and the back button are both swallowed, so the user cannot close
 * it; whoever pushes it must pop it through the popup navigation when the work ends.
 */
using BridgeApp.Resources.Values;
using BridgeApp;
using XLabs.Forms.Controls;
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;

namespace BridgeApp.View.DialogPages
{
    public class LoadingIndicator : Rg.Plugins.Popup.Pages.PopupPage
    {
        public LoadingIndicator(string title)
        {
            Animation = new ScaleAnimation();

            // There is no WidthRequest here, unlike the other dialogs, so the card sizes itself to
            // the title plus 48 units of padding on each side.
            var framedContent = new Frame
            {
                Padding = 48,
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                OutlineColor = ResourceProvider.GetInstance().GetColor(Colors.FrameShadow),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HasShadow = false,
                InputTransparent = ResourceProvider.Android,
                Content = new StackLayout
                {
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Children =
                    {
                        new Label
                        {
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Text = title,
                            TextColor = ResourceProvider.GetInstance().GetColor(Colors.PrimaryTextColor)
                        },
                        new ActivityIndicator()
                        {

                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            Color = ResourceProvider.GetInstance().GetColor(Colors.PrimaryTextColor),
                            IsRunning = true
                        }
                    }
                }
            };

            Content = framedContent;
        }

        /// <summary>
        /// Returning false leaves the popup open when the area outside the card is tapped.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the indicator stays on screen.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
