/*
 * Builds an options page where the user enters, submits and clears a beta key held by
 * FirmwareRestService. BuildView lays out a card with the key entry, a clear icon, a submit icon
 * and a hidden notification label. Editing the text swaps the clear icon for the submit icon. When
 * the entry loses focus, the key goes to the service, the entry is refilled from the service, and
 * the resulting state is shown in the label, which fades in and out before the entry is enabled
 * again. Tapping clear asks for confirmation and then clears the key through the service, using
 * the same refill and notification path.
 */
using System;
using System.Threading.Tasks;
using BridgeApp.View.Controls;
using BridgeApp.Resources.Values;
using Xamarin.Forms;
using FFImageLoading.Svg.Forms;
using BridgeApp.Firmware.REST;

namespace BridgeApp.View.Pages
{
    class OptionsPage : BaseContentPage
    {
        /// <summary>
        /// Hidden until betaKeyNotification sets its text and colour for a result and fades it in;
        /// the initial text is replaced before it is first shown.
        /// </summary>
        private Label _betaNotification;
        /// <summary>
        /// The clear icon shows only while the entry holds the reloaded key; the submit icon shows
        /// once the text is edited and stays until the key is reloaded.
        /// </summary>
        private SvgCachedImage _betaClear;
        private SvgCachedImage _betaSubmit;
        private StyleableEntry _betaKeyEntry;
        /// <summary>
        /// Icon sources loaded in InitializeComponents; BuildView assigns them as the icons'
        /// Source, so they have to be loaded before it runs.
        /// </summary>
        private SvgImageSource _clearIcon;
        private SvgImageSource _addIcon;

        protected override void BuildView()
        {

            _betaNotification = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                Text = Strings.BETA_KEY_INVALID,
                TextColor = _resProvider.GetColor(Colors.OBDAVORed),
                IsVisible = false,
            };

            _betaClear = new SvgCachedImage()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = _resProvider.GetDimen(Dimensions.IconSizeMedium),
                WidthRequest = _resProvider.GetDimen(Dimensions.IconSizeMedium),
                IsVisible = false,
                Source = _clearIcon,
                Margin = new Thickness(4, 0, 0, 0)
            };

            _betaClear.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    // DisplayAlert returns true only for the Yes button, so the key is kept when
                    // the user declines.
                    if (await DisplayAlert(Strings.BETA_KEY_DELETE, Strings.BETA_KEY_DELETE_QUESTION, Strings.Yes, Strings.No))
                    {
                        // The returned state is shown only after the entry has been refilled from
                        // the service.
                        KeyValidationStates success = FirmwareRestService.Instance.clearBetaApiKey();
                        updateApiKey();
                        betaKeyNotification(success);
                    }
                })
            });

            _betaSubmit = new SvgCachedImage()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = _resProvider.GetDimen(Dimensions.IconSizeMedium),
                WidthRequest = _resProvider.GetDimen(Dimensions.IconSizeMedium),
                IsVisible = false,
                Source = _addIcon,
                Margin = new Thickness(4, 0, 0, 0)
            };

            _betaKeyEntry = new StyleableEntry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = Strings.BETA_KEY_PLACEHOLDER,
                Mode = StyleableEntry.StyleMode.Dark,
            };
            // The key is submitted when the entry loses focus, not on each keystroke; typing only
            // swaps the icons.
            _betaKeyEntry.Unfocused += ValidateBetaKey;
            _betaKeyEntry.TextChanged += BetaKeyChange;

            Frame frame = new Frame()
            {
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = _resProvider.GetColor(Colors.SolidWhite),
                HasShadow = false,
                OutlineColor = _resProvider.GetColor(Colors.FrameShadow),
                Padding = 0,
                CornerRadius = 0,
                Margin = new Thickness(16, 48, 16, 0),
                InputTransparent = ResourceProvider.Android,
                Content = new StackLayout()
                {
                    Margin = 6,
                    Spacing = 0,
                    Children =
                    {
                        new StackLayout()
                        {
                            Orientation = StackOrientation.Vertical,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Spacing = 4,
                            Margin = new Thickness(16,32),
                            Children =
                            {
                                new Label()
                                {
                                    HorizontalOptions = LayoutOptions.Start,
                                    Text = Strings.BETA_KEY,
                                    FontAttributes = FontAttributes.Bold,
                                },
                                new StackLayout()
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    Spacing = 0,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Children = { _betaKeyEntry, _betaClear, _betaSubmit},
                                },
                                _betaNotification,
                            }
                        }
                    }
                }
            };

            Content = WrapInViewContainer(frame);
        }

        private async void BetaKeyChange(object sender, TextChangedEventArgs e)
        {
            // Any edit means the text may no longer match the stored key, so clear is hidden and
            // submit is shown.
            _betaClear.IsVisible = false;
            _betaSubmit.IsVisible = true;
        }

        private async void ValidateBetaKey(object sender, FocusEventArgs e)
        {
            // The entry stays disabled while the key is checked and through the notification
            // animation; betaKeyNotification re-enables it at its end.
            _betaKeyEntry.IsEnabled = false;
            string apiKey = _betaKeyEntry.Text;
            KeyValidationStates success = await FirmwareRestService.Instance.setBetaApiKey(apiKey);
            // The entry is refilled with whatever the service now returns, rather than keeping the
            // typed text.
            updateApiKey();
            betaKeyNotification(success);
            
        }

        private void updateApiKey()
        {
            // Setting Text can raise TextChanged and run BetaKeyChange, which shows submit; the
            // visibility lines come after this, so a reloaded key leaves only the clear icon, and
            // an empty one leaves neither icon.
            _betaKeyEntry.Text = FirmwareRestService.Instance.getBetaApiKey();
            if (_betaKeyEntry.Text != "")
            {
                _betaClear.IsVisible = true;
            }
            else
            {
                _betaClear.IsVisible = false;
            }
            _betaSubmit.IsVisible = false;
        }

        private async void betaKeyNotification(KeyValidationStates success)
        {
            // Success and cleared show green text; invalid, rate-limited and any other state show
            // red.
            switch (success)
            {
                case (KeyValidationStates.success):
                    {
                        _betaNotification.Text = Strings.BETA_KEY_ACCEPTED;
                        _betaNotification.TextColor = _resProvider.GetColor(Colors.OBDAVOGreenAccent);
                        break;
                    }
                case (KeyValidationStates.invalid):
                    {
                        _betaNotification.Text = Strings.BETA_KEY_INVALID;
                        _betaNotification.TextColor = _resProvider.GetColor(Colors.OBDAVORed);
                        break;
                    }
                case (KeyValidationStates.rateLimit):
                    {
                        _betaNotification.Text = Strings.BETA_KEY_RATELIMIT;
                        _betaNotification.TextColor = _resProvider.GetColor(Colors.OBDAVORed);
                        break;
                    }
                case (KeyValidationStates.cleared):
                    {
                        _betaNotification.Text = Strings.BETA_KEY_RESET;
                        _betaNotification.TextColor = _resProvider.GetColor(Colors.OBDAVOGreenAccent);
                        break;
                    }
                default:
                    {
                        _betaNotification.Text = Strings.BETA_KEY_UNKNOWN_STATE;
                        _betaNotification.TextColor = _resProvider.GetColor(Colors.OBDAVORed);
                        break;
                    }
            }
            
            // Starting at opacity 0 makes the label fade in: 500 ms in, 1000 ms held, 500 ms out,
            // so about 2 s pass before the entry is enabled again.
            _betaNotification.Opacity = 0;
            _betaNotification.IsVisible = true;
            await _betaNotification.FadeTo(1, 500);
            await Task.Delay(1000);
            await _betaNotification.FadeTo(0, 500);
            _betaNotification.IsVisible = false;
            _betaKeyEntry.IsEnabled = true;
        }

        protected override string GetTitle()
        {
            return Strings.Options;
        }

        protected override void InitializeBottomBar()
        {
            DefaultBottomBarInitialization();
        }

        protected override void InitializeComponents()
        {
            _clearIcon = _resProvider.GetSvgImageFromRes("ic_burger_close.svg");
            _addIcon = _resProvider.GetSvgImageFromRes("ic_plus_small.svg");
        }

        protected override void InitializeGestureCallbacks()
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloading on each appearance brings the entry and icons in line with the key the
            // service returns.
            updateApiKey();
        }

        public OptionsPage() : base(false)
        {
        }
    }
}
