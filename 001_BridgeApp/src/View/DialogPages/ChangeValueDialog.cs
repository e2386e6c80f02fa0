/*
 * Shows a popup where the user picks a number for a command by dragging a slider, and hands the
 * choice to a Callback. The constructor builds the whole layout and wires the handlers. The
 * slider's range and starting value come from the descriptor's range. Each slider move is snapped
 * to a multiple of the step size. OK sends the slider value to the callback as an int, and Cancel
 * pops the top popup from PopupNavigation. Tapping outside the frame is ignored.
 */
using System;
using BridgeApp.BLE.IR;
using BridgeApp.Resources.Values;
using BridgeApp.View.Controls;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace BridgeApp.View.DialogPages
{

    /// <summary>
    /// Popup page whose UI is built entirely in the constructor from _descriptor.range (min, max,
    /// def) and the optional message and unit.
    /// </summary>
    public class ChangeValueDialog : PopupPage
    {

        private Callback _callback;
        private CommandDescriptor _descriptor;
        /// <summary>
        /// Grid the slider snaps to. It is used as a divisor in the ValueChanged handler, and the
        /// default of 1 snaps to whole numbers.
        /// </summary>
        private double StepValue = 1;

        public ChangeValueDialog(CommandDescriptor descriptor, Callback callback, double stepSize = 1, string message = "", string unit = "")
        {
            _descriptor = descriptor;
            _callback = callback;
            // Step size replaces the field default, so callers can snap to steps such as 0.5 or 5.
            StepValue = stepSize;
            Animation = new ScaleAnimation();
          
            var valueView = new StyleableEntry()
            {
               VerticalOptions = LayoutOptions.Center,
               HorizontalOptions = LayoutOptions.FillAndExpand,
               Placeholder = Strings.ValuePlaceholder,
                PlaceholderColor = ResourceProvider.GetInstance().GetColor(Colors.PrimaryTextColor).MultiplyAlpha(0.25),
               Text = _descriptor.range.def.ToString(),
               Mode = StyleableEntry.StyleMode.Dark
            };

            // Starts at the descriptor default and is bounded by range.min and range.max, so
            // snapping can only produce values the slider accepts.
            var valueSlider = new Slider()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Maximum = _descriptor.range.max,
                Minimum = _descriptor.range.min,
                Value = _descriptor.range.def,
            };

            var desciptiveTitle = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 16),
                Text = message
            };

            // Hides the optional message label when message is null, empty or whitespace, so its
            // 16-unit bottom margin leaves no blank gap.
            if (string.IsNullOrWhiteSpace(message))
            {
                desciptiveTitle.IsVisible = false;
            }

            // Starts out showing the default followed by the unit, e.g. def 20 with unit "%" gives
            // "20%".
            var valueLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Text = _descriptor.range.def + unit
            };


            valueSlider.ValueChanged += (s, e) =>
            {
                // Rounds to the nearest whole number of steps, e.g. step 0.5 and NewValue 3.3 give
                // 6.6, rounded to 7, so the slider becomes 3.5. Math.Round rounds halves to the
                // even neighbour, so 2.5 steps becomes 2.
                var val = Math.Round(e.NewValue / StepValue);
                // Writing the snapped value back raises ValueChanged again. The snapped value is
                // already a multiple of the step, so the nested pass computes the same number.
                valueSlider.Value = val * StepValue;
                valueLabel.Text = e.NewValue + unit;
            };
            
            // Device.OnPlatform pads the text with three spaces on each side on iOS only. Android
            // and Windows Phone get the plain string.
            var okButton = new Button()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Text = Device.OnPlatform("   ", string.Empty, string.Empty) + Strings.OK + Device.OnPlatform("   ", string.Empty, string.Empty),
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.OBDAVORed),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                WidthRequest = 50
            };

            var cancelButton = new Button()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Text = Device.OnPlatform("   ", string.Empty, string.Empty) + Strings.Cancel + Device.OnPlatform("   ", string.Empty, string.Empty),
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.IconGray),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),

            };

            // OK reports the value but does not pop the popup itself, unlike Cancel.
            okButton.Clicked += (s, e) =>
            {
                // Casting to int drops the fraction, e.g. a snapped 3.5 is reported as 3, and -2.5
                // as -2.
                _callback.OnValueChanged(descriptor, (int)valueSlider.Value);
            };

            // Pops whichever popup is on top of PopupNavigation's stack, which is this one while
            // it is showing.
            cancelButton.Clicked += (s, e) => { PopupNavigation.Instance.PopAsync(); };
            Content = new Frame()
            {
                Padding = new Thickness(24, 24, 24, 0),
                WidthRequest = 200,
                OutlineColor = ResourceProvider.GetInstance().GetColor(Colors.FrameShadow),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HasShadow = false,
                InputTransparent = ResourceProvider.Android,
                Content = new StackLayout()
                {

                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                    Children =
                    {
                        new Label
                        {
                            VerticalOptions = LayoutOptions.Start,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            Text = _descriptor.description,
                            TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
                            Margin = new Thickness(0, 0, 0, 16)
                        },
                        desciptiveTitle,
                        new StackLayout()
                        {
                            Children =
                            {
                                valueSlider,
                                valueLabel
                            },
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Margin = new Thickness(0, 0, 0, 36)
                        },
                       new StackLayout()
                       {
                           Children =
                           {
                               cancelButton,
                               okButton
                           },
                           Orientation = StackOrientation.Horizontal,
                           HorizontalOptions = LayoutOptions.End,
                       }
                    }

                },

            };
        }


        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the dialog open when the user taps outside the frame.
            return false;
        }

        /// <summary>
        /// Implemented by the caller to receive the result. The descriptor passed back is the one
        /// given to the constructor.
        /// </summary>
        public interface Callback
        {
            void OnValueChanged(CommandDescriptor descriptor, int value);
        }
    }
}
