/*
 * Shows a modal popup that picks one of a fixed set of command options with a slider that snaps to
 * evenly spaced positions, plus an optional selector picker and an optional trigger row. The
 * constructor builds the controls, then UpdateContent syncs them from the CommandSliderInput,
 * which is the single shared state. Slider moves, trigger taps and picker changes write straight
 * into that input object (ActiveDescriptor or the selector's active descriptor) and then refresh
 * the view. OK closes the popup and hands the input to the callback. Cancel only closes it, so any
 * edits already written to the input stay in place.
 */
using System;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using FFImageLoading.Svg.Forms;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.BLE.IR;
using BridgeApp.Resources.Values;
using BridgeApp.Resources.Values.Remotes;

namespace BridgeApp.View.ControlElements
{
    /// <summary>
    /// Popup page whose slider positions map one-to-one onto the entries of _input.Options, with
    /// position 0 also used when the trigger is chosen.
    /// </summary>
    class CommandSliderInputDialog : PopupPage
    {
        private CommandSliderInput _input;
        private String _title;
        private ResourceProvider _resProvider;
        private int _stepsize;
        private Picker selector;
        private Slider selection;
        private Label selectionLabel;
        private Label triggerLabel;
        private SvgCachedImage triggerIcon;
        private StackLayout trigger;
        /// <summary>
        /// -1 lists every selector descriptor in the picker; any other value limits how many picker
        /// entries are shown (see BuildLayout).
        /// </summary>
        private int _selectorCount = -1;
        private IControlElementCallback _callback;

        public CommandSliderInputDialog(String title, CommandSliderInput input, IControlElementCallback callback, int selectorCount)
        {
            _input = input;
            _title = title;
            _resProvider = ResourceProvider.GetInstance();
            _callback = callback;
            // Integer division gives the slider distance between neighbouring options. For
            // example, 5 options give 100 / 4 = 25 and 4 options give 100 / 3 = 33. Options must
            // hold at least two entries, or this divides by zero.
            _stepsize = 100 / (_input.Options.Count - 1);
            _selectorCount = selectorCount;
            // UpdateContent needs the labels, slider and trigger that BuildLayout creates, so it
            // has to run second.
            BuildLayout();
            UpdateContent();
        }

        private void BuildLayout()
        {
            var titleLabel = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = _title.GetRemoteString(),
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
                Margin = new Thickness(0, 0, 0, Dimensions.InterfaceMarginMedium)
            };

            selectionLabel = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = "Dummy",
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
                Margin = new Thickness(0, 0, 0, Dimensions.InterfaceMarginMedium),
            };

            triggerLabel = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = "Dummy",
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack)
            };

            triggerIcon = new SvgCachedImage
            {
                Source = _resProvider.GetSvgImageFromRes("sliderTriggerOff.svg"),
                HeightRequest = ResourceProvider.GetInstance().GetDimen(Dimensions.IconSizeMedium),
                WidthRequest = ResourceProvider.GetInstance().GetDimen(Dimensions.IconSizeMedium),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Opacity = 0.4
            };

            trigger = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, Dimensions.InterfaceMarginMedium),
                Spacing = 10.0
            };
            trigger.Children.Add(triggerLabel);
            trigger.Children.Add(triggerIcon);
            trigger.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => TriggerClicked()) });

            selection = new Slider
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Minimum = 0,
                Maximum = (_input.Options.Count - 1) * (100 / (_input.Options.Count - 1)),
                Value = 0,
                HeightRequest = 50,
                MinimumHeightRequest = 50,
                Margin = ResourceProvider.Android ? new Thickness(-16, -4) : new Thickness(0, -4)
            };
            // Snapping happens in sliderChanged, which also marks the slider option as active.
            selection.ValueChanged += (s, e) => sliderChanged(s, e);

            Button addBtn = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                Text = BridgeApp.Resources.Values.Strings.OK,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.OBDAVORed),
                WidthRequest = 50
            };
            addBtn.Clicked += (s, e) => ApproveSelection();

            Button cancelBtn = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                Text = BridgeApp.Resources.Values.Strings.Cancel,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.IconGray)
            };
            // Cancel does not undo changes that sliderChanged, TriggerClicked or SelectorChanged
            // already wrote into _input.
            cancelBtn.Clicked += (s, e) => PopupNavigation.Instance.PopAsync(true);

            selector = new Picker { Margin = new Thickness(0, 0, 0, Dimensions.InterfaceMarginMedium) };
            // The picker shows raw descriptor descriptions, while the labels look their text up in
            // RemoteStrings.
            if (_input.Selector() != null)
            {
                if (_selectorCount == -1)
                {
                    foreach (CommandDescriptor d in _input.Selector().CommandDescriptors)
                    {
                        selector.Items.Add(d.description);
                    }
                } else
                {
                    int uniqueSelectorCount = _input.Selector().GetUniqueSelectorCount();
                    int descriptorCount = _input.Selector().CommandDescriptors.Count;
                    // Takes descriptors from index 0 up to the start of the unique block plus
                    // _selectorCount, capped at the list length. For example, 6 descriptors with 2
                    // unique and _selectorCount 1 give a limit of 4 + 1, so indices 0 to 4 are
                    // listed.
                    for (int uniqueSelectorStart = descriptorCount - uniqueSelectorCount, i = 0; i < descriptorCount && i < uniqueSelectorStart + _selectorCount; ++i)
                    {
                        selector.Items.Add(_input.Selector().CommandDescriptors[i].description);
                    }
                }
                // The handler is attached before SelectedIndex is set, so setting index 0 runs
                // SelectorChanged straight away. That handler calls UpdateContent, which relies on
                // the labels and slider created above.
                selector.SelectedIndexChanged += SelectorChanged;
                selector.SelectedIndex = 0;
            }

            var frame = new Frame
            {
                WidthRequest = 200,
                OutlineColor = ResourceProvider.GetInstance().GetColor(Colors.FrameShadow),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(Dimensions.InterfaceMarginWide,
                    Dimensions.InterfaceMarginWide, Dimensions.InterfaceMarginWide, 0),
                HasShadow = false,
                InputTransparent = ResourceProvider.Android
            };

            var content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    titleLabel,
                    selector,
                    new StackLayout
                    {
                        Children = {selectionLabel },
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.Transparent,
                        Spacing = 10.0
                    },
                    new StackLayout
                    {
                        Children = {selection },
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.Transparent,
                        Spacing = 10.0
                    },
                    trigger,
                    new StackLayout
                    {
                        Children =
                        {
                            cancelBtn,
                            addBtn
                        },
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.End
                    }
                },
                BackgroundColor = Color.Transparent
            };


            frame.Content = content;
            this.Content = frame;
        }

        /// <summary>
        /// Chooses the trigger instead of a slider option and dims the slider.
        /// </summary>
        private void TriggerClicked()
        {
            // Value is reset first because a change raises ValueChanged, and sliderChanged sets
            // ActiveDescriptor to 0 and resets the opacities. The next lines then overwrite those
            // values.
            selection.Value = 0;
            // UpdateContent treats -1 as "no slider option", and it is not called here, so the
            // selection label keeps its current text.
            _input.ActiveDescriptor = -1;
            selection.Opacity = 0.4;
            triggerIcon.Opacity = 1;
        }

        private void sliderChanged(object sender, EventArgs e)
        {
            // Converts the raw position into an option index. With a step size of 25, a value of
            // 37 gives 1.48, which rounds to 1. Math.Round rounds halves to even, so 62.5 / 25 =
            // 2.5 gives 2.
            int val = (int)Math.Round(selection.Value / _stepsize);
            // Writing back the snapped value raises ValueChanged once more. That second pass
            // computes the same index and sets an unchanged value, so it stops there.
            selection.Value = val * _stepsize;
            selection.Opacity = 1;
            triggerIcon.Opacity = 0.4;
            _input.ActiveDescriptor = val;
            UpdateContent();
        }

        private void ApproveSelection()
        {
            PopupNavigation.Instance.PopAsync(true);
            _callback.SelectionMade(_input);
        }

        /// <summary>
        /// Pushes the state of _input into the controls. The selector and trigger are hidden when
        /// the input has none; they are never shown again, because the input does not change for
        /// the life of the dialog.
        /// </summary>
        private void UpdateContent()
        {
            _input.Selector()?.GetActiveCommandDescriptorIndex();
            // The trigger label is looked up in RemoteStrings by the toggle's description, or left
            // empty when there is no toggle.
            triggerLabel.Text = _input.Toggle != null ? RemoteStrings.ResourceManager.GetString(_input.Toggle?.description) : "";
            if (_input.ActiveDescriptor == -1)
            {
                selection.Value = 0;
                // With no active option, the label falls back to the first option's text while the
                // slider rests at 0.
                selectionLabel.Text = RemoteStrings.ResourceManager.GetString(_input.Options[0].description);
            } else
            {
                int pos = _input.ActiveDescriptor * _stepsize;
                // Only moves the slider when it is off position, so an already snapped value is
                // not set again through ValueChanged.
                if (selection.Value != pos)
                {
                    selection.Value = pos;
                }
                selectionLabel.Text = RemoteStrings.ResourceManager.GetString(_input.CommandDescriptor().description);
            }
            if (_input.Selector() == null)
            {
                selector.IsVisible = false;
            }
            if (_input.Toggle == null)
            {
                trigger.IsVisible = false;
            }
        }

        /// <summary>
        /// The picker index is used directly as the selector's descriptor index, which matches
        /// because the picker was filled from index 0 in order.
        /// </summary>
        private void SelectorChanged(object sender, EventArgs e)
        {
            Picker combo = (Picker)sender;
            _input.Selector().SetActiveCommandDescriptor(combo.SelectedIndex);

            UpdateContent();

        }

        /// <summary>
        /// Returning false stops a tap outside the frame from closing the popup, so the dialog only
        /// closes through its buttons.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }
    }
}
