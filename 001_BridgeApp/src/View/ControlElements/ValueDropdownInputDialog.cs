/*
 * Shows a popup in which the user picks a value for a ValueDropdownInput, optionally after
 * choosing one of the input's selector command descriptors in a second picker. The constructor
 * builds the widgets, and UpdateContent then fills the value picker from the input's Options and
 * ActiveValue. Changing the selector writes the new active descriptor to the input at once and
 * refills the value picker. OK writes the chosen value position into ActiveValue, closes the popup
 * and reports the input through the callback. Cancel only closes, and any selector change already
 * made stays on the input.
 */
using System;
using System.Collections.Generic;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.Resources.Values;
using BridgeApp.Resources.Values.Remotes;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace BridgeApp.View.ControlElements
{
    class ValueDropdownInputDialog : PopupPage
    {
        ValueDropdownInput _input;
        string _title;
        Picker selector;
        Picker valueSelector;
        IControlElementCallback _callback;
        /// <summary>
        /// -1 means the selector picker lists every command descriptor; any other value caps how
        /// many descriptors, counted from _firstDescriptor, it lists.
        /// </summary>
        private int _selectorCount = -1;
        // The selector entry the picker's first item stands for; the picker lists a trailing subset when a selector count is given.
        private int _firstDescriptor = 0;

        /// <summary>
        /// BuildLayout must run first, because UpdateContent writes into valueSelector and
        /// selector, which BuildLayout creates.
        /// </summary>
        public ValueDropdownInputDialog(string title, ValueDropdownInput input, IControlElementCallback callback, int selectorCount)
        {
            _input = input;
            _title = title;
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
                Margin = new Thickness(0, 0, 0, 16)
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
            valueSelector = new Picker()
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
                    // Example: 10 descriptors of which 4 are unique give a first index of 6; with
                    // a selector count of 3 the loop adds descriptors 6, 7 and 8, and it stops
                    // earlier if the end of the list comes first.
                    int firstDescriptorIndex = totalDescriptorCount - uniqueDescriptorCount;
                    _firstDescriptor = firstDescriptorIndex;

                    for (int i = firstDescriptorIndex; i < totalDescriptorCount && i < firstDescriptorIndex + _selectorCount; ++i)
                    {
                        selector.Items.Add(_input.Selector().CommandDescriptors[i].description);
                    }
                }

                // The handler is attached before SelectedIndex is set, so the initial selection
                // can already run SelectorChanged and UpdateContent; valueSelector must exist by
                // then.
                selector.SelectedIndexChanged += SelectorChanged;
                // Maps the active descriptor to a picker position by subtracting the offset: with
                // a first index of 6, active descriptor 7 selects item 1, and an active index
                // below 6 is clamped to item 0.
                selector.SelectedIndex = Math.Max(0, _input.Selector().GetActiveCommandDescriptorIndex() - _firstDescriptor);
            }

            var container = new Frame()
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

            var layout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,

                Children = {
                    title,
                    valueSelector,
                    selector,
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

        private void ApproveSelection()
        {
            // ActiveValue is set before the callback so the receiver sees the chosen value; it
            // holds the position in the picker list, not a key of Options.
            _input.ActiveValue = valueSelector.SelectedIndex;
            PopupNavigation.Instance.PopAsync();
            _callback.SelectionMade(_input);
        }

        private void UpdateContent()
        {
            int selectedIndex = _input.Selector()?.GetActiveCommandDescriptorIndex() ?? 0;

            if (_input.Selector() == null)
                selector.IsVisible = false;

            List<string> items = new List<string>();
            // Items follow the order in which Options is enumerated, and ActiveValue is used as a
            // position in that list: with options 10 Low and 20 High, an ActiveValue of 1 selects
            // High.
            foreach (KeyValuePair<int, string> pair in _input.Options)
            {
                items.Add(pair.Value);
            }
            valueSelector.ItemsSource = items;
            valueSelector.SelectedIndex = _input.ActiveValue;
        }

        private void SelectorChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            // Adds the offset back to turn the picker position into a descriptor index, then
            // rebuilds the value picker from the input.
            _input.Selector().SetActiveCommandDescriptor(picker.SelectedIndex + _firstDescriptor);
            UpdateContent();
        }

        /// <summary>
        /// Returning false keeps the popup open when the background is tapped, so only OK or Cancel
        /// close it.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }
    }
}
