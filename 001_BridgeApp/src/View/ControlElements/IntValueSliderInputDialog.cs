/*
 * Shows a modal popup that edits an integer value with a continuous slider, plus an optional
 * picker that switches which command descriptor is being edited. The slider reads and writes the
 * active descriptor's range.def, and takes its bounds from that descriptor's range.min and
 * range.max. The constructor builds the controls, sets the bounds, and only then attaches the
 * event handlers, so that setup does not write values back into the input. OK marks the selector's
 * active index on the input and passes the input to the callback. Cancel only closes the popup, so
 * values already written to range.def remain.
 */
using System;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.BLE.IR;
using BridgeApp.Resources.Values;
using BridgeApp.Resources.Values.Remotes;
using Xamarin.Forms;

namespace BridgeApp.View.ControlElements
{
    /// <summary>
    /// Unlike the option dialog, every integer in the active range is a valid slider value here.
    /// </summary>
    class IntValueSliderInputDialog : PopupPage
    {
        private Picker selector;
        private Slider selection;
        private Label selectionLabel;
        private Button cancelBtn;
        private Button addBtn;
        private IntValueSliderInput _input;
        private String _title;
        private ResourceProvider _resProvider;
        /// <summary>
        /// -1 lists every selector descriptor in the picker; any other value limits the count the
        /// same way as in the option dialog.
        /// </summary>
        private int _selectorCount = -1;
        private IControlElementCallback _callback;

        public IntValueSliderInputDialog(String title, IntValueSliderInput input, IControlElementCallback callback, int selectorCount)
        {
            _input = input;
            _title = title;
            _resProvider = ResourceProvider.GetInstance();
            _callback = callback;
            _selectorCount = selectorCount;
            BuildLayout();
            // Setting the slider's bounds can force its Value to change. Doing this before
            // InitEvents keeps that forced change from being written into range.def.
            UpdateBounds();
            // Handlers are attached after BuildLayout has set SelectedIndex, so SelectorChanged
            // does not run during construction.
            InitEvents();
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
                Margin = new Thickness(0, 0, 0, Dimensions.InterfaceMarginMedium) 
            };

            selection = new Slider
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Minimum = 0,
                Maximum = 100,
                Value = 0,
                HeightRequest = 30,
                MinimumHeightRequest = 30,
                Margin = ResourceProvider.Android ? new Thickness(-16, -4) : new Thickness(0, -4)
            };

            addBtn = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                Text = BridgeApp.Resources.Values.Strings.OK,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.OBDAVORed),
                WidthRequest = 50
            };

            cancelBtn = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                Text = BridgeApp.Resources.Values.Strings.Cancel,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.IconGray)
            };

            selector = new Picker { Margin = new Thickness(0, 0, 0, Dimensions.InterfaceMarginMedium) };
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
                    // Lists descriptors from index 0 up to the start of the unique block plus
                    // _selectorCount, capped at the list length.
                    for (int uniqueSelectorStart = descriptorCount - uniqueSelectorCount, i = 0; i < descriptorCount && i < uniqueSelectorStart + _selectorCount; ++i)
                    {
                        selector.Items.Add(_input.Selector().CommandDescriptors[i].description);
                    }
                }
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

        private void InitEvents()
        {
            selection.ValueChanged += (s, e) => sliderChanged(s, e);
            addBtn.Clicked += (s, e) => ApproveSelection();
            cancelBtn.Clicked += (s, e) => PopupNavigation.Instance.PopAsync(true);
            if (_input.Selector() != null)
            {
                selector.SelectedIndexChanged += SelectorChanged;
            }
        }

        private void sliderChanged(object sender, EventArgs e)
        {
            // Rounds the continuous slider value to an integer and stores it as the descriptor's
            // value. UpdateContent then moves the slider to that integer, which raises
            // ValueChanged one more time with an already rounded value.
            _input.CommandDescriptor().range.def = (int)Math.Round(selection.Value);
            UpdateContent();
        }

        private void ApproveSelection()
        {
            PopupNavigation.Instance.PopAsync(true);
            // Passes the picker's active index, or null when there is no selector, before the
            // callback reads the input.
            _input.SetActive(_input.Selector()?.GetActiveCommandDescriptorIndex());
            _callback.SelectionMade(_input);
        }

        private void UpdateContent()
        {
            // The slider is always driven from range.def, so the stored integer is the source of
            // truth.
            selection.Value = _input.CommandDescriptor().range.def;
            // When a conversion is present, the label shows the converted text instead of the raw
            // integer.
            if (_input._conversion != null)
            {
                selectionLabel.Text = _input._conversion.convertedValueToString(_input.CommandDescriptor().range.def);
            }
            else
            {
                selectionLabel.Text = _input.CommandDescriptor().range.def.ToString();
            }
            if (_input.Selector() == null)
            {
                selector.IsVisible = false;
            }
        }

        private void SelectorChanged(object sender, EventArgs e)
        {
            Picker combo = (Picker)sender;
            _input.Selector().SetActiveCommandDescriptor(combo.SelectedIndex);
            // Save the new descriptor's value first. UpdateBounds may force the slider Value into
            // the new range, and sliderChanged would then overwrite range.def with the forced
            // value. For example, going from 0..100 at 80 to 16..30 forces 30, and def is then put
            // back to its saved value.
            var def = _input.CommandDescriptor().range.def;
            UpdateBounds();
            _input.CommandDescriptor().range.def = def;
            UpdateContent();
        }

        private void UpdateBounds()
        {
            // Keeps Minimum below Maximum at each step. If the new maximum lies under the current
            // minimum, the minimum is lowered first. For example, going from 50..100 to 0..30 sets
            // the minimum to 0, then the maximum to 30. Otherwise the maximum is raised before the
            // minimum, as in 0..100 to 60..200.
            if (_input.CommandDescriptor().range.max < selection.Minimum)
                selection.Minimum = _input.CommandDescriptor().range.min;
            selection.Maximum = _input.CommandDescriptor().range.max;
            selection.Minimum = _input.CommandDescriptor().range.min;
        }

        /// <summary>
        /// Returning false stops a tap outside the frame from closing the popup.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }
    }
}
