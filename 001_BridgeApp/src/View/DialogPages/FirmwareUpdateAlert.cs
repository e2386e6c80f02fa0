/*
 * Shows a modal popup that asks the user whether to install a firmware update. It lists an info
 * text, the changelog, and the current and new version side by side. The constructor builds every
 * view up front and wires the two buttons: refusing only closes the popup, while accepting closes
 * it and then runs the action passed in. Taps on the dimmed background are ignored, so the user
 * has to pick one of the buttons to leave.
 */
using System;
using BridgeApp.Resources.Values;
using BridgeApp;
using XLabs.Forms.Controls;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;

namespace BridgeApp.View.DialogPages
{
    class FirmwareUpdateAlert : Rg.Plugins.Popup.Pages.PopupPage
    {
        public delegate void CloseCallback(bool accept);

        Label infoLabel;
        Label currentVersionLabel, newVersionLabel, changelogText;
        Label changelogLabel;
        Button buttonAccept, buttonRefuse;

        /// <summary>
        /// Action that runs after the close is requested when the user accepts. It may be null,
        /// because StartUpdate invokes it with ?.Invoke.
        /// </summary>
        Action _update;

        /// <summary>
        /// All text arrives as ready-made strings. currentVersion and newVersion are shown as
        /// given, with no comparison between them. The callback is only stored here and fires from
        /// the accept button.
        /// </summary>
        public FirmwareUpdateAlert(string title, string infoText, string changelog, string currentVersion, string newVersion, Action callback)
        {
            _update = callback;

            infoLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = infoText,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.PrimaryTextColor)
            };

            // Fixed heading above the changelog text; the 15-unit top margin separates it from the
            // info text.
            changelogLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = Strings.UPDATE_CHANGELOG,
                Margin = new Thickness(0, 15, 0, 0),
                FontAttributes = FontAttributes.Bold,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.PrimaryTextColor)
            };
            changelogText = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = changelog,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.PrimaryTextColor)
            };

            currentVersionLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = currentVersion,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.PrimaryTextColor)
            };

            newVersionLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = newVersion,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.PrimaryTextColor)
            };

            // Accept uses the accent color and refuse a gray one, so the two choices look
            // different while sharing the card's background color.
            buttonAccept = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Text = Strings.UPDATE_ACCEPT,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.OBDAVORed),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite)
            };

            buttonRefuse = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = Strings.UPDATE_REFUSE,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.IconGray),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite)
            };

            // The lambdas ignore sender and args. Routing through Cancel and StartUpdate keeps the
            // closing logic for each choice in one method.
            buttonAccept.Clicked += (s, e) => StartUpdate();
            buttonRefuse.Clicked += (s, e) => Cancel();

            // Two equal star rows and columns. Each Children entry is (view, column, row), so the
            // fixed captions sit in column 0 and the passed version strings in column 1, with the
            // current version on row 0 and the new version on row 1. Each column gets an equal
            // share of the roughly 240 units left inside the 280-wide frame after its 20-unit
            // padding.
            Grid versionInfoGrid = new Grid
            {
                Margin = new Thickness(0, 25, 0, 10),
                RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    },
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    },
                Children =
                    {
                        { new Label
                            {
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Text = Strings.UPDATE_CURRENT_VERSION,
                                TextColor = ResourceProvider.GetInstance().GetColor(Colors.PrimaryTextColor)
                            }, 0, 0
                        },
                        { currentVersionLabel, 1, 0 },
                        { new Label
                            {
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Text = Strings.UPDATE_NEW_VERSION,
                                TextColor = ResourceProvider.GetInstance().GetColor(Colors.PrimaryTextColor)
                            }, 0, 1
                        },
                        { newVersionLabel, 1, 1 }
                    }
            };

            // The frame is the visible dialog card: WidthRequest 280 fixes its width, and
            // CenterAndExpand centers it in the full-screen popup. Children stack top to bottom in
            // the listed order: title, info, changelog heading and text, version grid, then the
            // button row.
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
                        changelogLabel,
                        changelogText,
                        versionInfoGrid,
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.End,
                            Children =
                            {
                                buttonRefuse,
                                buttonAccept
                            }
                        }
                    }
                }
            };

            Content = framedContent;
        }

        /// <summary>
        /// Refusing only removes the topmost popup. No callback runs, so the caller is not told
        /// about the refusal.
        /// </summary>
        private void Cancel()
        {
            PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// PopAsync is not awaited, so _update starts right after the close is requested rather
        /// than after the popup has finished disappearing.
        /// </summary>
        private void StartUpdate()
        {
            PopupNavigation.Instance.PopAsync();
            _update?.Invoke();
        }

        /// <summary>
        /// Returning false keeps the popup open when the area outside the card is tapped, which
        /// forces a choice through the buttons.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }
    }
}
