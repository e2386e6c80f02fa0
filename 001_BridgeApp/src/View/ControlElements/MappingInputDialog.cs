/*
 * Shows a popup dialog for editing a MappingInput. Each SliderMappingOption gets a slider with a
 * value label, and each SelectionMappingOption gets a picker under its name. A command picker is
 * filled from the input's Selector() when there is one. The constructor builds the whole control
 * tree once in BuildLayout, then calls UpdateContent, which refreshes the slider labels and hides
 * the command picker when there is no selector. The slider and picker handlers write each new
 * value straight into the matching option object of _input, found by its lowIndex, and then call
 * UpdateContent. OK closes the popup and hands the edited _input to the callback.
 */
using System;
using System.Collections.Generic;
using BridgeApp.BLE.IR;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.Resources.Values;
using BridgeApp.Resources.Values.Remotes;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace BridgeApp.View.ControlElements
{
    /// <summary>
    /// Popup page whose controls are built once in the constructor; option values are edited
    /// through the _input reference, not a copy.
    /// </summary>
    class MappingInputDialog : PopupPage
    {
        /// <summary>
        /// Input being edited; its options array is both the source of the controls and the target
        /// of every change.
        /// </summary>
        MappingInput _input;
        private String _title;
        private ResourceProvider _resProvider;
        /// <summary>
        /// Command picker placed under the title. BuildLayout replaces it with a new Picker for
        /// each option, so after the loop it is the one created for the last option; with no
        /// options it stays as this initializer's empty picker.
        /// </summary>
        private Picker selector = new Picker();
        IControlElementCallback _callback;
        /// <summary>
        /// Value labels of the sliders, keyed by option lowIndex, so UpdateContent can reach the
        /// label of an option without walking the layout.
        /// </summary>
        private Dictionary<int, Label> _sliderLabels;

        public MappingInputDialog(String title, MappingInput input, IControlElementCallback callback)
        {
            _input = input;
            _title = title;
            _resProvider = ResourceProvider.GetInstance();
            _callback = callback;
            _sliderLabels = new Dictionary<int, Label>();
            // BuildLayout must run first, because UpdateContent reads _sliderLabels and selector,
            // which BuildLayout fills.
            BuildLayout();
            UpdateContent();
        }

        private void BuildLayout()
        {
            StackLayout inputLayout = new StackLayout() { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            inputLayout.BackgroundColor = Color.Transparent;
            
            // One pass per option, adding its controls to inputLayout in option order; an option
            // that is neither a slider nor a selection option gets no controls.
            foreach (MappingInputOption option in _input.options) {
                selector = new Picker()
                {
                    Margin = new Thickness(0, 0, 0, 16),
                };

                // The picker is filled only when the input has a selector; otherwise it stays
                // empty and UpdateContent hides it.
                if (_input.Selector() != null)
                {
                    foreach (CommandDescriptor descriptor in _input.Selector().CommandDescriptors)
                    {
                        selector.Items.Add(descriptor.description);
                    }
                    // The handler is attached before SelectedIndex is set, so the move from the
                    // Picker's initial -1 to 0 already raises SelectorChanged and runs
                    // UpdateContent during construction.
                    selector.SelectedIndexChanged += SelectorChanged;
                    selector.SelectedIndex = 0;
                }

                if (option is SliderMappingOption)
                {
                    // Range and start value come from the option's min, max and def; on Android
                    // the slider gets a negative horizontal margin of 16.
                    Slider slider = new Slider() {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Maximum = ((SliderMappingOption)option).max,
                        Minimum = ((SliderMappingOption)option).min,
                        Value = ((SliderMappingOption)option).def,
                        Margin = ResourceProvider.Android ? new Thickness(-16,-4) : new Thickness(0, -4)
                    };
                    // The lambda captures this option's lowIndex so sliderChanged can find the
                    // same option again in _input.options.
                    slider.ValueChanged += (object s, ValueChangedEventArgs e) => { sliderChanged(s, e, option.lowIndex); };
                    // Starts with the current def; later changes reach it through UpdateContent.
                    Label label = new Label()
                    {
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Text = "" + ((SliderMappingOption)option).def,
                        TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
                        Margin = new Thickness(0, 0, 0, 16)
                    };
                    // Dictionary.Add throws if two slider options share a lowIndex.
                    _sliderLabels.Add(option.lowIndex, label);
                    // The slider and its label go in two separate horizontal rows, with the label
                    // under the slider.
                    inputLayout.Children.Add(new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.Transparent,
                        Spacing = 10,
                        Children = { slider }
                    });
                    inputLayout.Children.Add(new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.Transparent,
                        Spacing = 10,
                        Children = { label }
                    });
                }

                if (option is SelectionMappingOption)
                {
                    Picker optionSelector = new Picker()
                    {
                        Margin = new Thickness(0, 0, 0, 8),
                    };
                    foreach (SelectionOption sOption in ((SelectionMappingOption)option).options)
                    {
                        optionSelector.Items.Add(sOption.name);
                    }
                    optionSelector.SelectedIndexChanged += (object sender, EventArgs e) => { OptionChanged(sender, e, option.lowIndex); };
                    // Set after the handler is attached, so when this changes the index
                    // OptionChanged runs and writes the same activeOption back.
                    optionSelector.SelectedIndex = ((SelectionMappingOption)option).activeOption;

                    Label label = new Label()
                    {
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Text = option.name,
                        TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
                        Margin = new Thickness(0, 0, 0, 0)
                    };
                    StackLayout optionLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.Transparent,
                        Children = { label, optionSelector }
                    };

                    inputLayout.Children.Add(optionLayout);
                }
            }

            // _title is a resource key; ResourceManager.GetString returns null for an unknown key,
            // leaving the label without text.
            Label titleLabel = new Label()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = RemoteStrings.ResourceManager.GetString(_title),
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
                Margin = new Thickness(0,0,0,16)
            };
            Button ok = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Text = Strings.OK,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.OBDAVORed),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                WidthRequest = 50,
            };
            ok.Clicked += (object s, EventArgs e) => { ApproveSelection(); };

            Button cancel = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Text = Strings.Cancel,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.IconGray),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
            };
            // Cancel closes the popup without calling the callback; values the handlers already
            // wrote into _input stay changed.
            cancel.Clicked += (object s, EventArgs e) => { PopupNavigation.Instance.PopAsync(true); };
            
            Frame contentTemplate = new Frame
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

            // Order from top: title, command picker, option controls, then the row with Cancel and
            // OK.
            contentTemplate.Content = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Children = {
                    titleLabel,
                    selector,
                    inputLayout,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.End,
                        Children = {cancel, ok}
                    }
                }
            };
            this.Content = contentTemplate;
        }

        /// <summary>
        /// Only rewrites label texts and the picker's visibility, so every handler can call it
        /// after each change.
        /// </summary>
        private void UpdateContent()
        {
            foreach (MappingInputOption option in _input.options)
            {
                // The Count check skips work while no slider label exists yet, as when
                // SelectedIndex = 0 fires during the first loop pass.
                if (option is SliderMappingOption && _sliderLabels.Count > 0)
                {
                    if (_sliderLabels.ContainsKey(option.lowIndex))
                    {
                        // The text is rebuilt from def, the value sliderChanged stored, not read
                        // back from the slider.
                        _sliderLabels[option.lowIndex].Text = ("" + ((SliderMappingOption)option).def);
                    }
                }
            }

            // The picker is hidden rather than removed, so the layout keeps the same children.
            if (_input.Selector() == null) {
                this.selector.IsVisible = false;
            }
        }

        void ApproveSelection()
        {
            // The popup is closed before the callback runs; PopAsync is not awaited, so the
            // callback can run while the close animation is still going.
            PopupNavigation.Instance.PopAsync(true);
            // The callback receives the same _input object, already holding every edit made in the
            // dialog.
            _callback.SelectionMade(_input);
        }

        void SelectorChanged(object sender, System.EventArgs e)
        {
            UpdateContent();
        }

        /// <summary>
        /// Finds the first option whose lowIndex matches, casts it to SelectionMappingOption, and
        /// stores the picker's SelectedIndex as its activeOption.
        /// </summary>
        void OptionChanged(object sender, System.EventArgs e, int lowIndex)
        {
            ((SelectionMappingOption)Array.Find(_input.options, (MappingInputOption element) =>
            {
                return element.lowIndex == lowIndex;
            })).activeOption = ((Picker)sender).SelectedIndex;
            UpdateContent();
        }

        /// <summary>
        /// The slider value is truncated to int before being stored, so 4.9 becomes def 4, and
        /// UpdateContent then shows 4 in the label.
        /// </summary>
        void sliderChanged(object sender, System.EventArgs e, int lowIndex)
        {
            ((SliderMappingOption)Array.Find(_input.options, (MappingInputOption element) =>
            {
                return element.lowIndex == lowIndex;
            })).def = (int)((Slider)sender).Value;
            UpdateContent();
        }

        // Invoked when the background is clicked
        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open on a background tap, so it is closed only
            // through Cancel or OK.
            return false;
        }
    }
}
