/*
 * Shows a yes/no popup with a message and Cancel and OK buttons, and runs the success or deny
 * action passed in. The buttons only invoke those actions and neither one closes the popup, so any
 * dismissal has to happen inside the actions.
 */
using System;
using BridgeApp.Resources.Values;
using BridgeApp;
using XLabs.Forms.Controls;
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;
using SkiaSharp;

namespace BridgeApp.View.DialogPages
{
    public class OkCancelDialog : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// success and deny are called without a null check, so both must be supplied.
        /// </summary>
        public OkCancelDialog(string msg, Action success, Action deny)
        {
            Animation = new ScaleAnimation();

            // The 36-unit bottom margin is the only spacing between the message and the button
            // row, because the frame has no bottom padding.
            Label label = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
                Margin = new Thickness(0,0,0,36),
                Text = msg
            };

            // On iOS the text is padded with three spaces on each side, so "OK" becomes "   OK
            // "; other platforms get the bare text. The 50-unit width request applies only to the
            // OK button.
            var okButton = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Text = Device.OnPlatform(iOS: "   ", Android: "", WinPhone: "") + Strings.OK + Device.OnPlatform(iOS: "   ", Android: "", WinPhone: ""),
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.OBDAVORed),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                WidthRequest = 50
            };

            var cancelButton = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Text = Device.OnPlatform(iOS: "   ", Android: "", WinPhone: "") + Strings.Cancel + Device.OnPlatform(iOS: "   ", Android: "", WinPhone: ""),
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.IconGray),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite)
            };

            // Clicks go straight to the caller's actions; no popup navigation happens here.
            okButton.Clicked += (s, e) => success();
            cancelButton.Clicked += (s, e) => deny();

            // The 200-unit card is centered, with padding of 24 on the left, top and right and 0
            // at the bottom, so the right-aligned button row sits on the card's lower edge.
            var framedContent = new Frame
            {
                Padding = new Thickness(24, 24, 24, 0),
                WidthRequest = 200,
                OutlineColor = ResourceProvider.GetInstance().GetColor(Colors.FrameShadow),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HasShadow = false,
                InputTransparent = ResourceProvider.Android,
                Content = new StackLayout
                {
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        label,
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.End,
                            Children =
                            {
                                cancelButton,
                                okButton
                            }
                        }
                    }
                }
            };

            Content = framedContent;
        }

        /// <summary>
        /// Returning false keeps the popup open when the area outside the card is tapped, so the
        /// user must answer through a button.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }
    }
}
