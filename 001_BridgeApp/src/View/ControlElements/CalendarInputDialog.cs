/*
 * Shows a popup with a date picker and a time picker, both seeded from the CalendarInput's
 * DateTime, under a title looked up as a resource key. Nothing is written back while the user
 * edits. Only OK combines the picked date and time into the input's DateTime and hands the input
 * to the callback. Cancel just closes the popup, and tapping outside the frame does not close it.
 */
using System;
using BridgeApp.BLE.IR;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.Resources.Values;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace BridgeApp.View.ControlElements
{
    class CalendarInputDialog : PopupPage
    {
        private CalendarInput _input;
        private string _title;
        private IControlElementCallback _callback;
        /// <summary>
        /// Kept as fields because ApproveSelection reads their current values when OK is tapped.
        /// </summary>
        private DatePicker datePicker;
        private TimePicker timePicker;

        public CalendarInputDialog(String title, CalendarInput input, IControlElementCallback callback)
        {
            _input = input;
            _title = title;
            _callback = callback;
            // BuildLayout must come first so the pickers exist and are seeded before anything else
            // runs.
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
            title.Margin = new Thickness(0, 0, 0, 16);
            var dateTitle = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = Strings.Date,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack)
            };
            dateTitle.Margin = new Thickness(0, 0, 0, 0);

            var timeTitle = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = Strings.Time,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack)
            };
            timeTitle.Margin = new Thickness(0, 0, 0, 0);
            datePicker = new DatePicker();
            datePicker.Margin = new Thickness(0, 0, 0, 16);
            // The date picker is used only for the day; the time of day is carried separately by
            // the time picker below.
            datePicker.Date = _input.DateTime;

            timePicker = new TimePicker();
            timePicker.Margin = new Thickness(0, 0, 0, 16);
            // TimeOfDay splits out the time part so it can be added back onto the chosen day on
            // approval.
            timePicker.Time = _input.DateTime.TimeOfDay;
            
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
            // Cancel leaves _input untouched because edits live only in the pickers until OK is
            // tapped.
            cancelButton.Clicked += (s, e) => { PopupNavigation.Instance.PopAsync(true); };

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
                        dateTitle,
                        datePicker,
                        timeTitle,
                        timePicker,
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

        private void ApproveSelection()
        {
            // The pop is not awaited, so the input is updated and the callback called right after
            // the close starts.
            PopupNavigation.Instance.PopAsync(true);
            var dateTime = datePicker.Date;
            var time = timePicker.Time;
            // Example: datePicker.Date holds the picked day at midnight, and adding a picked time
            // of 14:30 gives that same day at 14:30.
            dateTime += time;
            _input.DateTime = dateTime;
            // The callback receives the same CalendarInput instance, now holding the combined
            // value.
            _callback.SelectionMade(_input);
        }

        private void UpdateContent()
        {
            _input.Selector()?.GetActiveCommandDescriptorIndex();
        }

        /// <summary>
        /// Returning false keeps the popup open when the area outside the frame is tapped, so only
        /// OK or Cancel close it.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }
    }
}
