/*
 * Shows a popup where the user edits a BitToggleInput through one tappable toggle row per option
 * and, when the input has one, a picker over its selector's command descriptors. Rows are keyed by
 * the option's bitIndex, and an optional reset row uses the key -1. The constructor builds every
 * view once in BuildLayout. Each tap or picker change writes straight into the input object and
 * then calls UpdateContent, which only swaps toggle icons and hides an unused picker. OK closes
 * the popup and passes that same input instance to the callback.
 */
using System;
using System.Collections.Generic;
using BridgeApp.BLE.IR;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.Resources.Values;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace BridgeApp.View.ControlElements
{
    class BitToggleInputDialog : PopupPage
    {
        private BitToggleInput _input;
        private string _title;
        private ResourceProvider _resProvider;
        private Picker selector;
        /// <summary>
        /// The three maps are keyed by option bitIndex, with -1 reserved for the reset row, and
        /// BuildLayout always adds the same keys to all three.
        /// </summary>
        private Dictionary<int, Label> optionLabels;
        private Dictionary<int, SvgCachedImage> optionToggleIcons;
        private Dictionary<int, StackLayout> optionToggles;
        /// <summary>
        /// -1 lists every selector descriptor; any other value limits how many descriptors past the
        /// first unique one are listed (see BuildLayout).
        /// </summary>
        private int _selectorCount = -1;
        private IControlElementCallback _callback;
        /// <summary>
        /// Holds only the reset row's on/off look; it starts off and is not read from the input.
        /// </summary>
        private bool _resetActive;

        public BitToggleInputDialog(String title, BitToggleInput input, IControlElementCallback callback, int selectorCount)
        {
            _input = input;
            _title = title;
            _resProvider = ResourceProvider.GetInstance();
            _callback = callback;
            _resetActive = false;
            _selectorCount = selectorCount;
            optionLabels = new Dictionary<int, Label>();
            optionToggleIcons = new Dictionary<int, SvgCachedImage>();
            optionToggles = new Dictionary<int, StackLayout>();
            // BuildLayout must run first because UpdateContent indexes into the icon dictionaries
            // it fills; BuildLayout may already trigger UpdateContent through the picker event.
            BuildLayout();
            UpdateContent();
        }

        private void BuildLayout()
        {
            var title = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = BridgeApp.Resources.Values.Remotes.RemoteStrings.ResourceManager.GetString(_title),
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack)
            };
            title.Margin = new Thickness(0, 0, 0, 8);

            /* Create the reset toggle if reset is supported */
            if (_input.hasReset) {
                var label = new Label
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Text = _input.resetString,
                    TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack)
                };

                var icon = new SvgCachedImage
                {
                    Source = _resProvider.GetSvgImageFromRes("toggleOff.svg"),
                    HeightRequest = ResourceProvider.GetInstance().GetDimen(Dimensions.IconSizeMedium),
                    WidthRequest = ResourceProvider.GetInstance().GetDimen(Dimensions.IconSizeMedium),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                // If an option also used bitIndex -1, the later Add for that option would throw
                // because the key is already taken.
                optionLabels.Add(-1, label);
                optionToggleIcons.Add(-1, icon);

                var optionLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children = { icon, label }
                };
                optionLayout.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => { ToggleClicked(-1); })
                });

                optionToggles.Add(-1, optionLayout);
            }

            foreach (var option in _input.options)
            {
                var label = new Label
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Text = option.name,
                    TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack)
                };

                var icon = new SvgCachedImage
                {
                    Source = _resProvider.GetSvgImageFromRes("toggleOff.svg"),
                    HeightRequest = ResourceProvider.GetInstance().GetDimen(Dimensions.IconSizeMedium),
                    WidthRequest = ResourceProvider.GetInstance().GetDimen(Dimensions.IconSizeMedium),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Dictionary.Add throws ArgumentException if two options share a bitIndex, so bit
                // indexes must be unique within the input.
                optionLabels.Add(option.bitIndex, label);
                optionToggleIcons.Add(option.bitIndex, icon);

                var optionLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children = { icon, label }
                };
                optionLayout.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    
                    Command = new Command(() => { ToggleClicked(option.bitIndex); })
                });
                
                optionToggles.Add(option.bitIndex, optionLayout);
            }

            var okButton = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Text = Strings.OK,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.OBDAVORed)
            };
            okButton.BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite);
            okButton.WidthRequest = 50;
            okButton.Clicked += (s, e) => { ApproveSelection(); };

            var cancelButton = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Text = Strings.Cancel,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.IconGray)
            };
            cancelButton.BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite);
            // Cancel only closes the popup; toggle and picker changes have already been written
            // into _input and are not undone here.
            cancelButton.Clicked += (s, e) => { PopupNavigation.Instance.PopAsync(true); };

            selector = new Picker();
            selector.Margin = new Thickness(0, 0, 0, 16);
            if(_input.Selector() != null)
            {
                if(_selectorCount == -1)
                {
                    foreach (var descriptor in _input.Selector().CommandDescriptors)
                    {
                        selector.Items.Add(descriptor.description);
                    }
                }
                else
                {
                    // Add only a relevant piece
                    int uniqueSelectorCount = _input.Selector().GetUniqueSelectorCount();
                    int totalSelectorCount = _input.Selector().CommandDescriptors.Count;
                    // Example: 10 descriptors of which 4 are unique give firstSelectorIndex 6;
                    // with _selectorCount 2 the loop lists indexes 0 to 7, and the i <
                    // totalSelectorCount check stops it at the end of the list if _selectorCount
                    // is larger.
                    int firstSelectorIndex = totalSelectorCount - uniqueSelectorCount;
                    for(int i = 0; i < totalSelectorCount && i < (firstSelectorIndex + _selectorCount); i++)
                    {

                        selector.Items.Add(_input.Selector().CommandDescriptors[i].description);
                    }
                }
                // The handler is attached before SelectedIndex is set to 0 so that this change
                // raises SelectorChanged and makes descriptor 0 the active one from the start.
                selector.SelectedIndexChanged += SelectorChanged;
                selector.SelectedIndex = 0;
            }
            
            var optionsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            foreach (var option in optionToggles)
            {
                optionsLayout.Children.Add(option.Value);
            }

            var background = new Frame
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
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                    Children = {
                        title,
                        selector,
                        optionsLayout,
                        new StackLayout {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.End,
                            Children = {
                                cancelButton,
                                okButton
                            }
                        }
                    }
                }
            };
            
            this.Content = background;
        }

        /// <summary>
        /// With a reset row the toggles act as a single choice: the tapped bit becomes the only
        /// true state and tapping reset (-1) clears them all. For example, options 0, 1 and 2 with
        /// a tap on 1 end as false, true, false with reset off. Without reset, each tap flips only
        /// that option's state.
        /// </summary>
        private void ToggleClicked(int bitIndex)
        {
            if (_input.hasReset) {
                foreach (var option in _input.options) {
                    option.state = option.bitIndex == bitIndex;
                }
                _resetActive = bitIndex == -1;
            } else {
                var option = Array.Find(_input.options, element => { return element.bitIndex == bitIndex; });
                option.state = !option.state;
            }

            UpdateContent();
        }

        private void SelectorChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            // The picker index is passed directly as a descriptor index; this lines up because
            // items were added from descriptor 0 onward in list order.
            _input.Selector().SetActiveCommandDescriptor(picker.SelectedIndex);
            UpdateContent();
        }

        /// <summary>
        /// Refreshes only icon sources from the current states; labels, texts and row layout stay
        /// as BuildLayout created them.
        /// </summary>
        private void UpdateContent()
        {
            foreach (var option in _input.options)
            {
                optionToggleIcons[option.bitIndex].Source = option.state ? _resProvider.GetSvgImageFromRes("toggleOn.svg") : _resProvider.GetSvgImageFromRes("toggleOff.svg");
            }

            /* Update reset toggle if it exist */
            if (_input.hasReset) {
                optionToggleIcons[-1].Source = _resetActive ? _resProvider.GetSvgImageFromRes("toggleOn.svg") : _resProvider.GetSvgImageFromRes("toggleOff.svg");
            }
            
            if (_input.Selector() == null)
            {
                // With no selector the picker has no items and is hidden, but it stays in the
                // layout.
                selector.IsVisible = false;

            }

        }

        private void ApproveSelection()
        {
            // PopAsync is not awaited, so the callback runs as the close starts and receives the
            // same input instance the dialog has been editing.
            PopupNavigation.Instance.PopAsync(true);
            _callback.SelectionMade(_input);
        }

        // To avoid closing a popup page when the background area is clicked.
        protected override bool OnBackgroundClicked()
        {
            return false;
        }
    }
}
