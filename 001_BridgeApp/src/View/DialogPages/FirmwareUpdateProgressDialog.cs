/*
 * Shows a popup that tracks a firmware flash through the FirmwareObserver interface and cannot be
 * dismissed by the user. Reports arrive through UpdateStatus and are posted to the main thread.
 * There they either update the stage text, percentage and bar, or, for specific values above 100,
 * end the dialog through OnSuccess or OnError. Both endings clear the keep-screen-on flag, show an
 * alert, pop the popup if one remains and then run the close callback given to the constructor.
 */
using System;
using BridgeApp.Resources.Values;
using BridgeApp;
using XLabs.Forms.Controls;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using BridgeApp.Firmware;
using SkiaSharp;

namespace BridgeApp.View.DialogPages
{
    class FirmwareUpdateProgressDialog : Rg.Plugins.Popup.Pages.PopupPage, FirmwareObserver
    {
        public delegate void CloseCallback();

        Label stageLabel;
        Label progressLabel, infoLabel;
        ProgressBar progressBar;
        /// <summary>
        /// Runs once the dialog finishes, after either success or error; it may be null.
        /// </summary>
        CloseCallback onCloseCallback;

        public FirmwareUpdateProgressDialog(string title, CloseCallback onCloseCallback)
        {
            this.onCloseCallback = onCloseCallback;

            // Starts out showing the title and is replaced by the localized stage name on each
            // progress report.
            stageLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = title,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.PrimaryTextColor)
            };

            infoLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = Strings.FIRMWARE_UPDATE_INFO,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.PrimaryTextColor)
            };

            progressBar = new ProgressBar
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Progress = 0
            };

            // The fixed 40-unit width keeps the bar's width steady as the text changes from "0%"
            // to "100%". The label stays empty until the first report.
            progressLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 40,
                Text = ""
            };

            var framedContent = new Frame
            {
                Padding = 20,
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                OutlineColor = ResourceProvider.GetInstance().GetColor(Colors.FrameShadow),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 280,
                HasShadow = false,
                InputTransparent = ResourceProvider.Android,
                Content = new StackLayout
                {
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new Label
                        {
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Text = title,
                            FontSize = 18,
                            FontAttributes = FontAttributes.Bold,
                            TextColor = ResourceProvider.GetInstance().GetColor(Colors.PrimaryTextColor),
                            Margin = new Thickness(0,0,0,25)
                        },
                        infoLabel,
                        new StackLayout
                        {
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Color.Transparent,
                            Margin = new Thickness(0,0,0,10),
                            Orientation = StackOrientation.Horizontal,
                            Children = 
                            {
                                progressBar,
                                progressLabel
                            }
                        },
                        stageLabel
                    }
                }
            };

            Content = framedContent;
        }

        //FirmwareObserver implmentation

        public async void UpdateStatus(string stage, int progress)
        {
            // Work is posted to the main thread so the UI is only touched there, whatever thread
            // calls this. Values from 0 to 100 are treated as a percentage. Above 100, 200 or 103
            // ends in OnError, 101 ends in OnSuccess, and any other value is dropped without
            // touching the UI.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (progress > 100)
                {
                    if (progress == 200 || progress == 103)
                    {
                        OnError();
                        return;
                    }
                    if (progress == 101)
                    {
                        OnSuccess();
                        return;
                    }
                    return;
                }
                // stage is a resource key, not display text; the label shows the string
                // ResourceManager finds for it in the current culture.
                stageLabel.Text = Strings.ResourceManager.GetString(stage);
                // Example: progress 45 gives 0.45 for the bar and "45%" for the label, and the bar
                // animates there linearly over 10 ms.
                double progressFraction = progress / 100.0;
                progressLabel.Text = progress + "%";
                progressBar.ProgressTo(progressFraction, 10, Easing.Linear);
            });
        }

        /// <summary>
        /// The alert is awaited first, so the popup stays up until the user taps OK. The stack
        /// count check skips popping when nothing is left there, and the callback runs last.
        /// </summary>
        private async void OnError()
        {
            DeviceDisplay.KeepScreenOn = false;
            await DisplayAlert(Strings.FLASHING_ERROR, Strings.FLASHING_ERROR_MESSAGE, Strings.OK);
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync();
            }
            onCloseCallback?.Invoke();
        }

        /// <summary>
        /// Same sequence as OnError but with the finished texts: clear the screen-on flag, await
        /// the alert, pop the popup if present, then run the callback.
        /// </summary>
        private async void OnSuccess()
        {
            DeviceDisplay.KeepScreenOn = false;
            await DisplayAlert(Strings.FLASHING_FINISHED, Strings.FLASHING_FINISHED_MESSAGE, Strings.OK);
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync();
            }
            onCloseCallback?.Invoke();
        }

        /// <summary>
        /// Background taps are blocked here (false) and the back button in OnBackButtonPressed
        /// (true). The dialog therefore only closes through the success or error path.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
