/*
 * Shows a popup in which the user switches a ValueToggleInput between the minimum and maximum of
 * its command descriptor's range, optionally after choosing a selector command descriptor in a
 * picker. The constructor builds the widgets, and UpdateContent then syncs the switch, its labels
 * and the two toggle icons with the input's ActiveValue. The switch and two tappable stacks all
 * lead into ToggleClicked, which writes min or max into ActiveValue straight away. The selector
 * picker likewise writes the active descriptor at once. OK then only closes the popup and passes
 * the input to the callback; Cancel closes without a callback and does not undo what was already
 * written.
 */
using System;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.Resources.Values;
using BridgeApp.Resources.Values.Remotes;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace BridgeApp.View.ControlElements
{
    class ValueToggleInputDialog : PopupPage
    {
        ValueToggleInput _input;
        string _title;
        ResourceProvider _resProvider;
        StackLayout toggleLeft;
        StackLayout toggleRight;
        Label labelLeft;
        Label labelRight;
        Switch toggle;
        SvgCachedImage toggleLeftIcon;
        SvgCachedImage toggleRightIcon;
        Picker selector;
        IControlElementCallback _callback;
        /// <summary>
        /// -1 lists every selector descriptor; any other value caps how many descriptors, counted
        /// from _firstDescriptor, the picker lists.
        /// </summary>
        int _selectorCount = -1;
        // The selector entry the picker's first item stands for; the picker lists a trailing subset when a selector count is given.
        int _firstDescriptor = 0;

        /// <summary>
        /// UpdateContent must run after BuildLayout, because it writes into the labels, icons,
        /// switch and picker that BuildLayout creates.
        /// </summary>
        public ValueToggleInputDialog(string title, ValueToggleInput input, IControlElementCallback callback, int selectorCount)
        {
            _input = input;
            _title = title;
            _resProvider = ResourceProvider.GetInstance();
            _callback = callback;
            _selectorCount = selectorCount;

            BuildLayout();
            UpdateContent();
        }

        private void BuildLayout()
        {
            Label title = new Label()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = BridgeApp.Resources.Values.Remotes.RemoteStrings.ResourceManager.GetString(_title),
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
                Margin = new Thickness(0,0,0,16)
            };

            // Starts in the on position when ActiveValue equals the range maximum; UpdateContent
            // sets it again after the layout is built.
            toggle = new Switch
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsToggled = isInputActive()
            };
                
            // The placeholder text is replaced by the OFF string in UpdateContent; labelRight gets
            // ON the same way.
            labelLeft = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = "Dummy",
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack)
            };
            // Both icons start as toggleOff.svg, and UpdateContent swaps them according to
            // isInputActive.
            toggleLeftIcon = new SvgCachedImage()
            {
                Source = _resProvider.GetSvgImageFromRes("toggleOff.svg"),
                HeightRequest = ResourceProvider.GetInstance().GetDimen(Dimensions.IconSizeMedium),
                WidthRequest = ResourceProvider.GetInstance().GetDimen(Dimensions.IconSizeMedium),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            toggleLeft = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                        labelLeft,
                        toggleLeftIcon
                }
            };
            // Tapping this stack picks state 0, which ToggleClicked maps to the range minimum.
            toggleLeft.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => ToggleClicked(0)),
            });

            labelRight = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = "Dummy",
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack)
            };
            toggleRightIcon = new SvgCachedImage()
            {
                Source = _resProvider.GetSvgImageFromRes("toggleOff.svg"),
                HeightRequest = ResourceProvider.GetInstance().GetDimen(Dimensions.IconSizeMedium),
                WidthRequest = ResourceProvider.GetInstance().GetDimen(Dimensions.IconSizeMedium),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            toggleRight = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    labelRight,
                    toggleRightIcon
                }
            };
            // Tapping this stack picks state 1, the range maximum; it writes ActiveValue only, and
            // the switch and icons change on the next UpdateContent call.
            toggleRight.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => ToggleClicked(1)),
            });

            // On is state 1 (maximum) and off is state 0 (minimum). Any change of IsToggled raises
            // this event, including the one UpdateContent makes, so turning the switch off this
            // way writes the range minimum even if ActiveValue held some other value below the
            // maximum.
            toggle.Toggled += (s, e) =>
            {
                ToggleClicked(toggle.IsToggled ? 1 : 0);
            };
            

            Button ok = new Button()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Text = Strings.OK,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.OBDAVORed),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                WidthRequest = 50
            };
            ok.Clicked += (s, e) => {
                ApproveSelection();
            };

            Button cancel = new Button()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Text = Strings.Cancel,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.IconGray),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite)
            };
            cancel.Clicked += (s, e) => {
                PopupNavigation.Instance.PopAsync();
            };

            selector = new Picker()
            {
                Margin = new Thickness(0, 0, 0, 16)
            };

            // Without a selector the picker stays empty, and UpdateContent hides it.
            if(_input.Selector() != null)
            {
                if (_selectorCount == -1)
                {
                    foreach (var descriptor in _input.Selector().CommandDescriptors)
                    {
                        selector.Items.Add(descriptor.description);
                    }
                }
                else
                {
                    int uniqueDescriptorCount = _input.Selector().GetUniqueSelectorCount();
                    int totalDescriptorCount = _input.Selector().CommandDescriptors.Count;
                    // Example: 8 descriptors of which 2 are unique give a first index of 6; with a
                    // selector count of 5 the loop adds only 6 and 7, because the end of the list
                    // comes first.
                    int firstDescriptorIndex = totalDescriptorCount - uniqueDescriptorCount;
                    _firstDescriptor = firstDescriptorIndex;

                    for (int i = firstDescriptorIndex; i < totalDescriptorCount && i < firstDescriptorIndex + _selectorCount; ++i)
                    {
                        selector.Items.Add(_input.Selector().CommandDescriptors[i].description);
                    }
                }

                // The handler is attached before SelectedIndex is set, so the initial selection
                // can already run SelectorChanged and UpdateContent; the switch, labels and icons
                // used there must already be created above.
                selector.SelectedIndexChanged += SelectorChanged;
                // The picker position is the active descriptor index minus _firstDescriptor,
                // clamped at 0: active descriptor 7 with a first index of 6 selects item 1.
                selector.SelectedIndex = Math.Max(0, _input.Selector().GetActiveCommandDescriptorIndex() - _firstDescriptor);
            }

            var container = new Frame()
            {
                Padding = new Thickness(24,24,24,0),
                WidthRequest = 200,
                OutlineColor = ResourceProvider.GetInstance().GetColor(Colors.FrameShadow),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HasShadow = false,
                InputTransparent = ResourceProvider.Android
            };

            var layout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,

                Children = {
                    title,
                    selector,
                    new StackLayout{
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.Transparent,
                        Spacing = 30,
                        Children = {
                            labelLeft, toggle, labelRight
                        }
                    },
                    new StackLayout{
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.End,
                        Children = {
                            cancel,ok
                        }
                    }
                }
            };
            container.Content = layout;
            Content = container;
        }

        /// <summary>
        /// Maps 0 to range.min and any other state to range.max of the input's current command
        /// descriptor; the value is written to the input immediately, not on OK.
        /// </summary>
        private void ToggleClicked(int state)
        {
            _input.ActiveValue = state == 0 ? _input.CommandDescriptor().range.min : _input.CommandDescriptor().range.max;
        }

        /// <summary>
        /// ActiveValue was already written by ToggleClicked, so OK only closes the popup and hands
        /// the input to the callback; PopAsync is not awaited, so the callback runs while the popup
        /// is closing.
        /// </summary>
        private void ApproveSelection()
        {
            PopupNavigation.Instance.PopAsync();
            _callback.SelectionMade(_input);
        }

        private void UpdateContent()
        {
            int selectedIndex = _input.Selector()?.GetActiveCommandDescriptorIndex() ?? 0;

            labelLeft.Text = BridgeApp.Resources.Values.Remotes.SelectorStrings.OFF;
            labelRight.Text = BridgeApp.Resources.Values.Remotes.SelectorStrings.ON;

            toggle.IsToggled = isInputActive();
            // With ActiveValue equal to range.max, the switch shows on, the left icon shows
            // toggleOn.svg and the right icon shows toggleOff.svg; otherwise the icons are
            // reversed.
            toggleLeftIcon.Source = isInputActive() ? _resProvider.GetSvgImageFromRes("toggleOn.svg") : _resProvider.GetSvgImageFromRes("toggleOff.svg");
            toggleRightIcon.Source = !isInputActive() ? _resProvider.GetSvgImageFromRes("toggleOn.svg") : _resProvider.GetSvgImageFromRes("toggleOff.svg");

            // Without a selector the picker has no items, so it is hidden rather than shown empty.
            if (_input.Selector() == null)
                selector.IsVisible = false;
        }

        /// <summary>
        /// Only an exact match with range.max counts as active; range.min and any value in between
        /// read as off.
        /// </summary>
        private bool isInputActive()
        {
            return _input.ActiveValue == _input.CommandDescriptor().range.max;
        }

        private void SelectorChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            // Converts the picker position back to a descriptor index by adding _firstDescriptor,
            // then re-syncs the switch and icons with the input.
            _input.Selector().SetActiveCommandDescriptor(picker.SelectedIndex + _firstDescriptor);
            UpdateContent();
        }

        /// <summary>
        /// Returning false keeps the popup open on a background tap, so it closes only through OK
        /// or Cancel.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }
    }
}
