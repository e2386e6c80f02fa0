/*
 * A settings page for a Bluetooth LE bridge. It writes the bridge's date, time and key brightness
 * when the user edits them, and reads back the light value and the firmware, software and hardware
 * versions. Each read and write goes through the static _bleSending semaphore, so one command and
 * its reply are never interleaved with another. OnAppearing loads the starting values while
 * holding App.updateBridgeValues, releases it, and only then starts the polling loop that
 * refreshes the light value. Every BLE path first checks FirmwareManager.Instance.IsUpdating, so
 * no bridge traffic goes out while a firmware update runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BridgeApp.BLE;
using BridgeApp.Firmware;
using BridgeApp.Resources.Values;
using BridgeApp.View.Controls;
using static BridgeApp.View.Controls.ColorPicker;
using BridgeApp.View.DialogPages;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace BridgeApp.View.Pages
{
    /// <summary>
    /// Acts as the color callback for the indicator bar and as a firmware observer alongside its
    /// page role; all bridge I/O below uses _bleManager and _resProvider from the base page.
    /// </summary>
    public class BridgeConfigPage : BaseContentPage, OnColorChangeCallback, FirmwareObserver
    {
        /// <summary>
        /// Static, with a count of one, so every instance of this page shares one lock: a write and
        /// a read-then-reply pair can never overlap on the bridge, even across page instances.
        /// </summary>
        private static SemaphoreSlim _bleSending = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Longest wait in milliseconds for a single BLE send or read before the caller moves on;
        /// the timed-out task is not cancelled and keeps running.
        /// </summary>
        private const Int32 TASK_TIMEOUT = 500;
        /// <summary>
        /// Pause in milliseconds between two light-value polls in updateValues.
        /// </summary>
        private const Int32 UPDATE_CYCLE = 1000;

        private BoxView _indicator;

        private BottomBarItem _homeItem;

        private StackLayout _settings, _information;
        private StackLayout _settingsToggle, _informationToggle, _settingsToggleText, _informationToggleText;
        private SvgCachedImage _settingsToggleIcon, _informationToggleIcon;

        private SvgCachedImage _firmwareSMTImage, _firmwareBluetoothImage, _syncButton, _deviceAlert, _deviceAlert2;

        private DatePicker _dateInput;
        private TimePicker _timeInput;
        private Slider _keyBrightnessSlider;
        /// <summary>
        /// While true, the slider's ValueChanged handler does not send the value to the bridge;
        /// updateKeyBrightness sets it around a fallback value so that value only shows locally.
        /// </summary>
        private bool _keyBrightnessUnknown;
        private Label _keyBrightnessLabel;
        private Label _BrightnesLabel;
        private Label _firmwareSMTLabel, _firmwareBluetoothLabel, _firmwareHardwareLabel;

        private bool _updateLoopActive = false;
        // Counts the loops started; a loop that is no longer the last one started ends.
        private int _updateLoop = 0;
        /// <summary>
        /// Set by updateDate while it writes the read-back date and time into the pickers; sendDate
        /// checks it so those picker changes are not sent straight back to the bridge.
        /// </summary>
        private bool _updatingDateTime = false;

        /// <summary>
        /// Filled by CheckNewFirmwareVersion and read by UpdateFirmwareVersion to build the update
        /// dialog.
        /// </summary>
        private FirmwareUpdateCheckResponse firmwareAvailable;
        private FirmwareUpdateCheckResponse softwareAvailable;

        public BridgeConfigPage() : base(false)
        {
        }

        /// <summary>
        /// Takes the first three bytes as red, green and blue, so the array must hold at least
        /// three bytes; byte values 0-255 map directly to the color channels.
        /// </summary>
        public void ColorArrived(Byte[] clr)
        {
            _indicator.BackgroundColor = Color.FromRgb(clr[0], clr[1], clr[2]);
        }

        #region SendingMethods

        /// <summary>
        /// async void, so callers in the picker and tap handlers do not wait for the write and
        /// cannot observe its failure; the write is skipped during a firmware update or while
        /// updateDate is filling the pickers.
        /// </summary>
        private async void sendDate(DateTime dateTime)
        {
            if (!_updatingDateTime && !isUpdating())
            {
                var servUUID = BLEConstants.GetCustomUUID(BLEConstants.SERVICE_SELDEREN_COM);
                var charUUID = BLEConstants.GetCustomUUID(BLEConstants.CHARACTERISTICS_SELDEREN_INPUT);

                // Eight-byte packet: two fixed leading bytes, then one byte each for year, month,
                // day, hour, minute and second. The year is sent as an offset from 2000, so a year
                // of 2000+n becomes the byte n; the Byte cast keeps only the low eight bits.
                Byte[] code = {
                    0x1A,
                    0x06,
                    (Byte)(dateTime.Year - 2000),
                    (Byte)dateTime.Month,
                    (Byte)dateTime.Day,
                    (Byte)dateTime.Hour,
                    (Byte)dateTime.Minute,
                    (Byte)dateTime.Second
                };

                try
                {
                    // The lock is taken inside try, and the finally always releases it; the wait
                    // itself only completes once any other sender has released it.
                    await _bleSending.WaitAsync();
                    Task cwTask = _bleManager.SendCustomBridgeCommand(servUUID, charUUID, code);
                    // Waits for whichever finishes first, the send or the 500 ms delay, so the
                    // lock is held at most about TASK_TIMEOUT even when the bridge does not
                    // answer.
                    Task delayTask = await Task.WhenAny(cwTask, Task.Delay(TASK_TIMEOUT));
                }
                finally
                {
                    _bleSending.Release();
                }
            }
        }

        /// <summary>
        /// Asks the bridge for its clock and writes the answer into the date and time pickers. It
        /// returns true in every case, so callers only use the task to know when it is done, not
        /// whether a value arrived.
        /// </summary>
        private async Task<Boolean> updateDate()
        {
            if (!isUpdating())
            {
                var servUUID = BLEConstants.GetCustomUUID(BLEConstants.SERVICE_SELDEREN_COM);
                var charUUID = BLEConstants.GetCustomUUID(BLEConstants.CHARACTERISTICS_SELDEREN_INPUT);
                var outputUUID = BLEConstants.GetCustomUUID(BLEConstants.CHARACTERISTICS_SELDEREN_OUTPUT);

                // One-byte request; the answer is read afterwards from the separate output
                // characteristic, not returned by the send.
                Byte[] code = { 0x1A };

                try
                {
                    await _bleSending.WaitAsync();
                    // Set only after the lock is held and cleared in finally, so any DateSelected
                    // or Time change raised while the pickers are set below finds the flag up and
                    // does not echo the value.
                    _updatingDateTime = true;
                    Task cwTask = _bleManager.SendCustomBridgeCommand(servUUID, charUUID, code);
                    Task delayTask = await Task.WhenAny(cwTask, Task.Delay(TASK_TIMEOUT));

                    // Gives the bridge 100 ms after the request before the output characteristic
                    // is read.
                    await Task.Delay(100);

                    byte[] response = await _bleManager.ReadValues(servUUID, outputUUID);
                    // A reply must carry at least eight bytes; bytes 2 to 7 hold year offset,
                    // month, day, hour, minute and second, the same layout sendDate writes.
                    // Shorter replies leave the pickers unchanged.
                    if (response.Length >= 8)
                    {
                        // Adds 2000 back to the year byte, so a byte of 7 gives the year 2007; a
                        // month or day of zero makes the DateTime constructor throw.
                        DateTime date = new DateTime(response[2] + 2000, response[3], response[4]);
                        TimeSpan time = new TimeSpan(response[5], response[6], response[7]);

                        _dateInput.Date = date;
                        _timeInput.Time = time;
                    }
                }
                finally
                {
                    // Cleared before the lock is released, so the next sender sees a consistent
                    // state.
                    _updatingDateTime = false;
                    _bleSending.Release();
                }
            }

            return true;
        }
        #endregion

        #region BuildView

        protected override void BuildView()
        {
            ScrollViewEnabled = true;

            #region Settings Elements

            /* The menu's settings part: Date and time, keyboard brightness*/

            _dateInput = new DatePicker
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Format = "dd.MM.yyyy"
            };

            // Combines the newly picked day with the hours, minutes and seconds currently in the
            // time picker, so changing only the date keeps the set time.
            _dateInput.DateSelected += (s, e) =>
            {
                DateTime d = e.NewDate;
                d = d.AddHours(_timeInput.Time.Hours);
                d = d.AddMinutes(_timeInput.Time.Minutes);
                d = d.AddSeconds(_timeInput.Time.Seconds);

                sendDate(d);
            };

            _timeInput = new TimePicker
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Format = "HH:mm:ss"
            };

            // TimePicker has no time-selected event here, so the generic PropertyChanged is
            // filtered by name and only the Time property triggers a send.
            _timeInput.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName.Equals("Time"))
                {
                    // Starts from the date picker's day at midnight and adds the picked time, e.g.
                    // a picked 14:05:30 gives that day at 14:05:30.
                    DateTime d = _dateInput.Date;
                    d = d.AddHours(_timeInput.Time.Hours);
                    d = d.AddMinutes(_timeInput.Time.Minutes);
                    d = d.AddSeconds(_timeInput.Time.Seconds);

                    sendDate(d);
                }
            };

            _syncButton = new SvgCachedImage
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Source = _resProvider.GetSvgImageFromRes("ic_sync.svg"),
                HeightRequest = _resProvider.GetDimen(Dimensions.IconSizeMedium),
                WidthRequest = _resProvider.GetDimen(Dimensions.IconSizeMedium),
                Margin = new Thickness(4, 0, 4, 0)
            };

            TapGestureRecognizer clicky = new TapGestureRecognizer();
            // Sends the phone's current local time, not the picker values, so one tap sets the
            // bridge clock to the device clock.
            clicky.Tapped += (s, e) =>
            {
                sendDate(DateTime.Now);
            };

            _syncButton.GestureRecognizers.Add(clicky);
            _keyBrightnessLabel = new Label()
            {
                Margin = new Thickness(4, 0, 0, 0),
                Text = "20%",
                TextColor = _resProvider.GetColor(Colors.PrimaryTextColor)
            };

            // Range 0 to 100 in percent; handler below snaps it to steps of 25.
            _keyBrightnessSlider = new Slider
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Minimum = 0,
                Maximum = 100,
                Value = 80,
                Margin = ResourceProvider.Android ? new Thickness(-16, -4) : new Thickness(0, -4)
            };
            // async lambda, so the event source does not wait for the BLE write.
            _keyBrightnessSlider.ValueChanged += async (s, e) =>
            {
                // Snaps to the nearest multiple of 25: 60 / 25 = 2.4 rounds to 2, giving 50.
                // Math.Round rounds halves to even, so 62.5 gives 2.5 and then 2, i.e. 50. Writing
                // Value here raises ValueChanged again with the snapped value.
                _keyBrightnessSlider.Value = Math.Round(e.NewValue / 25) * 25;

                _keyBrightnessLabel.Text = _keyBrightnessSlider.Value + "%";

                // Only a multiple of 25 is sent, so an off-step value from dragging is dropped and
                // the re-raised event carrying the snapped value does the write; it is also
                // skipped during a firmware update or while _keyBrightnessUnknown is set.
                if ((e.NewValue % 25 == 0) && !isUpdating() && !_keyBrightnessUnknown)
                {
                    var servUUID = BLEConstants.GetCustomUUID(BLEConstants.SERVICE_SELDEREN_COM);
                    var charUUID = BLEConstants.GetCustomUUID(BLEConstants.CHARACTERISTICS_SELDEREN_INPUT);
                    // Three-byte packet: two fixed leading bytes and the brightness percent as one
                    // byte, so 75 % is sent as 75.
                    Byte[] code = { 0x10, 0x01, (Byte)e.NewValue };

                    try
                    {
                        await _bleSending.WaitAsync();
                        Task cwTask = _bleManager.SendCustomBridgeCommand(servUUID, charUUID, code);
                        // Same bounded wait as in sendDate: the lock is released after the send
                        // finishes or after TASK_TIMEOUT, whichever comes first.
                        Task delayTask = await Task.WhenAny(cwTask, Task.Delay(TASK_TIMEOUT));
                    }

                    finally
                    {
                        _bleSending.Release();
                    }
                }
            };

            _deviceAlert = new SvgCachedImage
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Source = _resProvider.GetSvgImageFromRes("ic_alert.svg"),
                HeightRequest = _resProvider.GetDimen(Dimensions.IconSizeMedium),
                WidthRequest = _resProvider.GetDimen(Dimensions.IconSizeMedium),
                Margin = new Thickness(4, 0, 4, 0)
            };

            _deviceAlert2 = new SvgCachedImage
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Source = _resProvider.GetSvgImageFromRes("ic_alert.svg"),
                HeightRequest = _resProvider.GetDimen(Dimensions.IconSizeMedium),
                WidthRequest = _resProvider.GetDimen(Dimensions.IconSizeMedium),
                Margin = new Thickness(4, 0, 4, 0)
            };

            TapGestureRecognizer remoteClicky = new TapGestureRecognizer();
            // Opens an action sheet listing remote types with a cancel button; the call is not
            // awaited.
            remoteClicky.Tapped += (s, e) =>
            {
                this.DisplayActionSheet(Strings.ChooseRemote+":", Strings.Cancel, null, "PDiDali", "PDiMDi", "PdiPlus", "PDiUser", "XLightControlTW");
            };
            // Both alert icons share the same recognizer, so a tap on either opens the same sheet.
            _deviceAlert.GestureRecognizers.Add(remoteClicky);
            _deviceAlert2.GestureRecognizers.Add(remoteClicky);

            StackLayout dateAndTimeStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(16, 8),
                Children =
                {
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Label
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center,
                                Text = Strings.Date,
                                TextColor = _resProvider.GetColor(Colors.PrimaryTextColor)
                            },
                            _dateInput
                        }
                    },
                    new BoxView
                    {
                        BackgroundColor = _resProvider.GetColor(Colors.HeaderGray),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 1,
                        Margin = new Thickness(0, 8)
                    },
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Label
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center,
                                Text = Strings.Time,
                                TextColor = _resProvider.GetColor(Colors.PrimaryTextColor)
                            },
                            _timeInput
                        }
                    },
                    new BoxView
                    {
                        BackgroundColor = _resProvider.GetColor(Colors.HeaderGray),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 1,
                        Margin = new Thickness(0, 8)
                    },
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 16),
                        Orientation = StackOrientation.Vertical,
                        Children =
                        {
                            new Label
                            {
                                Text = Strings.KeyboardBrightness,
                                TextColor = _resProvider.GetColor(Colors.PrimaryTextColor),
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center
                            },
                            new StackLayout
                             {
                                 HorizontalOptions = LayoutOptions.FillAndExpand,
                                 Orientation = StackOrientation.Horizontal,
                                 Children =
                                 {
                                    _keyBrightnessSlider,
                                    _keyBrightnessLabel
                                 }
                            }
                        }
                    }
                }
            };

            _settings = dateAndTimeStack;
            #endregion

            #region Settings Toggle

            // InputTransparent lets taps on the header text pass through to the surrounding
            // _settingsToggle, whose recognizer does the expand and collapse.
            _settingsToggleText = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions  = LayoutOptions.FillAndExpand,
                Padding = new Thickness(16, 0, 0, 0),
                InputTransparent = true,
                BackgroundColor = _resProvider.GetColor(Colors.OBDAVORed),
                Children =
                {
                    new Label()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        FontSize = 16,
                        TextColor = _resProvider.GetColor(Colors.SolidWhite),
                        Text = Strings.Settings.ToUpper()
                    }
                }
            };

            _settingsToggleIcon = new SvgCachedImage
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Source = _resProvider.GetSvgImageFromRes("ic_close_red.svg"),
                HeightRequest = _resProvider.GetDimen(Dimensions.IconAccordion),
                WidthRequest = _resProvider.GetDimen(Dimensions.IconAccordion)
            };

            _settingsToggle = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 4, 0, 4),
                Children =
                {
                    _settingsToggleText,
                    _settingsToggleIcon
                }
            };

            TapGestureRecognizer settingsClick = new TapGestureRecognizer();
            // Accordion switch: collapsing shows the gray open icon and gray header, expanding
            // shows the red close icon and red header; the visible flag of _settings is the only
            // state.
            settingsClick.Tapped += (s, e) =>
            {
                if (_settings.IsVisible)
                {
                    _settingsToggleIcon.Source = _resProvider.GetSvgImageFromRes("ic_open_gray.svg");
                    _settingsToggleText.BackgroundColor = _resProvider.GetColor(Colors.ToggleGray);
                    _settings.IsVisible = false;
                }
                else
                {
                    _settingsToggleIcon.Source = _resProvider.GetSvgImageFromRes("ic_close_red.svg");
                    _settingsToggleText.BackgroundColor = _resProvider.GetColor(Colors.OBDAVORed);
                    _settings.IsVisible = true;
                }
            };
            _settingsToggle.GestureRecognizers.Add(settingsClick);
            #endregion

            #region Information

            // Starts as the unknown value with the lux unit; updateBrightness replaces it on each
            // poll.
            _BrightnesLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.End,
                Text = Strings.UnknownValue + " " + Strings.Lux,
                TextColor = _resProvider.GetColor(Colors.PrimaryTextColor)
            };

            _firmwareSMTLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.End,
                Text = Strings.UnknownValue,
                TextColor = _resProvider.GetColor(Colors.PrimaryTextColor)
            };

            // Tapping the firmware version text and tapping the download icon both go to
            // UpdateFirmwareVersion, which itself checks whether an update is offered.
            _firmwareSMTLabel.GestureRecognizers.Add(new TapGestureRecognizer((_) => { UpdateFirmwareVersion(); }));

            // Hidden until CheckNewFirmwareVersion finds a newer firmware; its visibility is one
            // of the conditions UpdateFirmwareVersion tests.
            _firmwareSMTImage = new SvgCachedImage
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false,
                WidthRequest = _resProvider.GetDimen(Dimensions.IconSizeSmall),
                HeightRequest = _resProvider.GetDimen(Dimensions.IconSizeSmall),
                Source = _resProvider.GetSvgImageFromRes("ic_download_firm_red.svg")
            };
            _firmwareSMTImage.GestureRecognizers.Add(new TapGestureRecognizer((_) => { UpdateFirmwareVersion(); }));

            _firmwareBluetoothLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.End,
                Text = Strings.UnknownValue,
                TextColor = _resProvider.GetColor(Colors.PrimaryTextColor)
            };

            // Tapping the software version text or its icon calls UpdateBluetoothVersion.
            _firmwareBluetoothLabel.GestureRecognizers.Add(new TapGestureRecognizer((_) => { UpdateBluetoothVersion(); }));

            _firmwareBluetoothImage = new SvgCachedImage
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false,
                WidthRequest = _resProvider.GetDimen(Dimensions.IconSizeSmall),
                HeightRequest = _resProvider.GetDimen(Dimensions.IconSizeSmall),
                Source = _resProvider.GetSvgImageFromRes("ic_download_firm_red.svg")
            };
            _firmwareBluetoothImage.GestureRecognizers.Add(new TapGestureRecognizer((_) => { UpdateBluetoothVersion(); }));

            _firmwareHardwareLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.End,
                Text = Strings.UnknownValue,
                TextColor = _resProvider.GetColor(Colors.PrimaryTextColor)
            };

            // Tapping the hardware version opens TestPopup's simulated update progress.
            _firmwareHardwareLabel.GestureRecognizers.Add(new TapGestureRecognizer((_) => { TestPopup(); }));

            StackLayout informationStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(16, 8),
                Children =
                {
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Label
                            {
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                Text = Strings.BridgeLightvalue,
                                TextColor = _resProvider.GetColor(Colors.PrimaryTextColor)
                            },
                            _BrightnesLabel
                        }
                    },
                    new BoxView
                    {
                        BackgroundColor = _resProvider.GetColor(Colors.HeaderGray),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 1,
                        Margin = new Thickness(0, 8)
                    },
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Label
                            {
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                Text = Strings.FirmwareVersionLabel,
                                TextColor = _resProvider.GetColor(Colors.PrimaryTextColor)
                            },
                            _firmwareSMTLabel,
                            _firmwareSMTImage
                        }
                    },
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Label
                            {
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                Text = Strings.SoftwareVersionLabel,
                                TextColor = _resProvider.GetColor(Colors.PrimaryTextColor)
                            },
                            _firmwareBluetoothLabel,
                            _firmwareBluetoothImage
                        }
                    },
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Label
                            {
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                Text = Strings.HardwareVersionLabel,
                                TextColor = _resProvider.GetColor(Colors.PrimaryTextColor)
                            },
                            _firmwareHardwareLabel
                        }
                    }
                }
            };

            _information = informationStack;
            #endregion

            #region Information Toggle

            // Same pattern as the settings header: input passes through to _informationToggle.
            _informationToggleText = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(16, 0, 0, 0),
                InputTransparent = true,
                BackgroundColor = _resProvider.GetColor(Colors.OBDAVORed),
                Children =
                {
                    new Label()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        FontSize = 16,
                        TextColor = _resProvider.GetColor(Colors.SolidWhite),
                        Text = Strings.BridgeInfoTab.ToUpper()
                    }
                }
            };

            _informationToggleIcon = new SvgCachedImage
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Source = _resProvider.GetSvgImageFromRes("ic_close_red.svg"),
                HeightRequest = _resProvider.GetDimen(Dimensions.IconAccordion),
                WidthRequest = _resProvider.GetDimen(Dimensions.IconAccordion)
            };

            _informationToggle = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 4, 0, 4),
                Children =
                {
                    _informationToggleText,
                    _informationToggleIcon
                }
            };

            TapGestureRecognizer infoClicky = new TapGestureRecognizer();
            // Same expand and collapse logic as the settings toggle, applied to _information.
            infoClicky.Tapped += (s, e) =>
            {
                if (_information.IsVisible)
                {
                    _informationToggleIcon.Source = _resProvider.GetSvgImageFromRes("ic_open_gray.svg");
                    _informationToggleText.BackgroundColor = _resProvider.GetColor(Colors.ToggleGray);
                    _information.IsVisible = false;
                }
                else
                {
                    _informationToggleIcon.Source = _resProvider.GetSvgImageFromRes("ic_close_red.svg");
                    _informationToggleText.BackgroundColor = _resProvider.GetColor(Colors.OBDAVORed);
                    _information.IsVisible = true;
                }
            };

            _informationToggle.GestureRecognizers.Add(infoClicky);

            #endregion

            // InputTransparent follows ResourceProvider.Android, so on Android the frame itself
            // takes no input.
            Frame frame = new Frame
            {
                VerticalOptions = LayoutOptions.Start,
                InputTransparent = ResourceProvider.Android,
                Padding = 0,
                BackgroundColor = _resProvider.GetColor(Colors.SolidWhite),
                OutlineColor = _resProvider.GetColor(Colors.FrameShadow),
                CornerRadius = 0f,
                HasShadow = false,
                HeightRequest = _resProvider.ScreenHeight - 96 - _resProvider.GetDimen(Dimensions.ActionBarHeight),
                Margin = new Thickness(16, 48, 16, 0),
                Content = new ScrollView()
                {
                    Content = new StackLayout()
                    {
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(16,24),
                        Spacing = 0,
                        Children =
                        {
                            _settingsToggle,
                            _settings,
                            _informationToggle,
                            _information
                        }
                    }
                }
            };

            // WrapInViewContainer from the base page places the frame into the page layout.
            Content = WrapInViewContainer(frame, false);
        }
        #endregion

        #region OnClickHandling

        /// <summary>
        /// Asks FirmwareManager for an available update and shows the download icon only when the
        /// response says one exists; async void, so OnAppearing does not wait for it.
        /// </summary>
        private async void CheckNewFirmwareVersion()
        {
            firmwareAvailable = await FirmwareManager.Instance.checkForNewFirmware();
            if (firmwareAvailable.newFirmwareAvailable)
            {
                _firmwareSMTImage.IsVisible = true;
            }
            else
            {
                _firmwareSMTImage.IsVisible = false;
            }
        }

        private async void CheckNewBluetoothVersion()
        {
        }

        private async void UpdateFirmwareVersion()
        {
            // All three must hold: the icon is showing, the stored check still reports a new
            // firmware, and no update is already running; otherwise the tap does nothing.
            if (_firmwareSMTImage.IsVisible && firmwareAvailable.newFirmwareAvailable && !isUpdating())
            {
                String message = Strings.UPDATE_FIRMWARE_INFO;
                String currentVersion = firmwareAvailable.currentVersion;
                String newVersion = firmwareAvailable.newVersion.version;

                String changelog = firmwareAvailable.newVersion.changelog;

                // Shows the changelog with the current and offered versions;
                // UpdateFirmwareCallback runs only if the dialog invokes it.
                await _navigationListener.DisplayModalDialog(new FirmwareUpdateAlert(Strings.UPDATE_FIRMWARE_TITLE, message, changelog, currentVersion, newVersion, UpdateFirmwareCallback));
            }
        }

        /// <summary>
        /// Starts the firmware update once the user confirms in the update dialog.
        /// </summary>
        private void UpdateFirmwareCallback()
        {
            // Turns off the base manager's disconnect alert for the update; OnUpdatePopupClose
            // turns it back on.
            _bleManager.showDisconnectAlert = false;
            FirmwareUpdateProgressDialog updateProgress = new FirmwareUpdateProgressDialog(Strings.FirmwareUpdateProgressTitle, OnUpdatePopupClose);
            _navigationListener.DisplayModalDialog(updateProgress);
            // The progress dialog is registered as observer before UpdateFirmware starts, so it
            // can receive progress from the start; the dialog is shown without awaiting it.
            FirmwareManager.Instance.AddObserver(updateProgress);
            FirmwareManager.Instance.UpdateFirmware();
        }

        private async void UpdateBluetoothVersion()
        {
        }

        /// <summary>
        /// Runs the progress dialog through a scripted sequence without touching the bridge,
        /// keeping the screen on until OnUpdatePopupClose turns it off.
        /// </summary>
        private async void TestPopup()
        {
            DeviceDisplay.KeepScreenOn = true;
            FirmwareUpdateProgressDialog progress = new FirmwareUpdateProgressDialog(Strings.FirmwareUpdateProgressTitle, OnUpdatePopupClose);
            _navigationListener.DisplayModalDialog(progress);

            // 102 steps 100 ms apart, about 10.2 seconds: steps 0 to 40 report downloading with
            // the step as progress, 41 to 100 report flashing, and step 101 reports finished with
            // the value 200.
            for (int i = 0; i <= 101; i++)
            {
                if (i <= 40)
                {
                    progress.UpdateStatus("STAGE_DOWNLOADING", i);
                }
                if (i > 40 && i <= 100)
                {
                    progress.UpdateStatus("STAGE_FLASHING", i);
                }
                if (i == 101)
                {
                    progress.UpdateStatus("FLASHING_FINISHED", 200);
                }
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Shared close handler of both progress dialogs: lets the screen sleep again, navigates
        /// back, and restores the disconnect alert turned off in UpdateFirmwareCallback.
        /// </summary>
        private async void OnUpdatePopupClose()
        {
            DeviceDisplay.KeepScreenOn = false;
            _navigationListener.OnNavigateBack(true);
            _bleManager.showDisconnectAlert = true;
        }

        #endregion

        #region PageLifecycle

        protected override String GetTitle()
        {
            return Strings.Settings;
        }

        /// <summary>
        /// async void override: the base page does not wait for these reads, so the page can show
        /// before the values arrive.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Takes the app-wide lock that updateValues also takes, so the start-up reads and a
            // running poll cannot overlap.
            await App.updateBridgeValues.WaitAsync();

            Task delayTask;

            // Each read is bounded by a race against a delay: the page waits at most 500 ms per
            // read before going on.
            delayTask = await Task.WhenAny(updateDate(), Task.Delay(TASK_TIMEOUT));
            updateDate();

            delayTask = await Task.WhenAny(updateSMTFirmware(), Task.Delay(TASK_TIMEOUT));
            updateSMTFirmware();

            delayTask = await Task.WhenAny(updateBluetoothFirmwareVersionLabel(), Task.Delay(TASK_TIMEOUT));
            updateBluetoothFirmwareVersionLabel();

            delayTask = await Task.WhenAny(updateHardwareVersionLabel(), Task.Delay(TASK_TIMEOUT));
            updateHardwareVersionLabel();

            // Key brightness gets up to 10 seconds instead of TASK_TIMEOUT before the start-up
            // sequence continues.
            delayTask = await Task.WhenAny(updateKeyBrightness(), Task.Delay(10000));
            updateKeyBrightness();

            // Starts the firmware update check without waiting for it; it does not use the BLE
            // lock.
            CheckNewFirmwareVersion();

            // Released before updateValues starts, because the poll loop takes the same lock on
            // its first cycle.
            App.updateBridgeValues.Release();

            // Starts a new poll loop; its generation number makes any older loop of this page
            // stop.
            updateValues();
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // Stops the poll loop at its next check; a loop already waiting in its delay finishes
            // that wait first.
            _updateLoopActive = false;
        }
        #endregion

        public override void DeviceDisconnected()
        {
            base.DeviceDisconnected();
            // Same stop as on disappearing, so no polls are sent after the bridge disconnects.
            _updateLoopActive = false;
        }

        /// <summary>
        /// Runs until _updateLoopActive is cleared or a newer loop starts; each cycle polls the
        /// light value unless a firmware update runs, then waits UPDATE_CYCLE.
        /// </summary>
        private async void updateValues()
        {
            _updateLoopActive = true;
            // Example: calling this twice gives loops 1 and 2; loop 1 sees _updateLoop = 2 at its
            // next check and ends, so only one loop keeps polling.
            var loop = ++_updateLoop;
            while (_updateLoopActive && loop == _updateLoop)
            {
                if (!isUpdating())
                {
                    // Holds the app-wide lock only for the poll itself, not during the delay, so
                    // OnAppearing can take it between cycles.
                    await App.updateBridgeValues.WaitAsync();

                    // A slow bridge reply delays the loop by at most TASK_TIMEOUT before the lock
                    // is released.
                    Task delayTask = await Task.WhenAny(updateBrightness(), Task.Delay(TASK_TIMEOUT));
                    updateBrightness();
                    App.updateBridgeValues.Release();
                }
                // The pause runs even while a firmware update is active, so the loop keeps
                // checking about once a second and resumes polling afterwards.
                await Task.Delay(UPDATE_CYCLE);
            }
        }

        /// <summary>
        /// Reads the bridge's light value and shows it in lux; returns true in every case and
        /// changes nothing during a firmware update.
        /// </summary>
        private async Task<Boolean> updateBrightness()
        {
            if (!isUpdating())
            {
                // Starts empty, so if the read throws before assignment the check below takes the
                // unknown branch.
                Byte[] brightness = new byte[0];

                try
                {
                    await _bleSending.WaitAsync();
                    brightness = await getValue(0x41);
                }
                finally
                {
                    // The lock is released before the reply is parsed; the parsing runs in
                    // finally, so the label is set even if the read threw.
                    _bleSending.Release();

                    // A valid reply has at least four bytes and echoes the request code in its
                    // first byte; null, short or mismatched replies show the unknown value.
                    if (brightness != null && brightness.Length > 3 && brightness[0] == 0x41)
                    {
                        Byte[] luxTemp = new byte[2];
                        // Bytes 2 and 3 of the reply hold the raw value, low byte first.
                        Array.Copy(brightness, 2, luxTemp, 0, 2);

                        // BitConverter follows the host's byte order, so the pair is reversed on
                        // big-endian hosts to keep reading it as little-endian.
                        if (!BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(luxTemp);
                        }

                        // The raw value is in tenths of a lux: bytes 0xD2 0x04 give 1234, times
                        // 0.1 gives 123.4, rounded to 123. Math.Round rounds halves to even, so
                        // 12.5 gives 12.
                        Double lux = BitConverter.ToUInt16(luxTemp, 0) * 0.1;
                        lux = Math.Round(lux);

                        _BrightnesLabel.Text = string.Format("{0} " + Strings.Lux, lux.ToString());
                    }
                    else
                    {
                        _BrightnesLabel.Text = Strings.UnknownValue;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the key brightness and moves the slider to it; like updateBrightness it always
        /// returns true and parses the reply in finally after releasing the lock.
        /// </summary>
        private async Task<Boolean> updateKeyBrightness()
        {
            if (!isUpdating())
            {
                Byte[] keybrightness = new byte[0];

                try
                {
                    await _bleSending.WaitAsync();
                    keybrightness = await getValue(0x10);
                }
                finally
                {
                    _bleSending.Release();

                    // Same reply rule as the light value: at least four bytes and the request code
                    // echoed in byte 0; byte 2 holds the percent.
                    if (keybrightness != null && keybrightness.Length > 3 && keybrightness[0] == 0x10)
                    {
                        // Setting Value raises the slider's ValueChanged handler, which snaps the
                        // value to a step of 25 and updates the label.
                        _keyBrightnessSlider.Value = keybrightness[2];
                        _keyBrightnessLabel.Text = string.Format("{0}%", keybrightness[2].ToString());
                    }
                    else
                    {
                        // Shows 50 % without writing it to the bridge, whose setting is unknown.
                        _keyBrightnessUnknown = true;
                        _keyBrightnessSlider.Value = 50;
                        _keyBrightnessUnknown = false;
                        _keyBrightnessLabel.Text = "50%";
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Shows whatever version string FirmwareManager returns; this read does not take
        /// _bleSending.
        /// </summary>
        private async Task<Boolean> updateSMTFirmware()
        {
            String result = await FirmwareManager.Instance.getSMTFirmwareVersion();
            _firmwareSMTLabel.Text = result;
            return true;
        }

        /// <summary>
        /// Same pattern for the software version label.
        /// </summary>
        private async Task<Boolean> updateBluetoothFirmwareVersionLabel()
        {
            String result = await FirmwareManager.Instance.getBluetoothSoftwareVersion();
            _firmwareBluetoothLabel.Text = result;
            return true;
        }

        /// <summary>
        /// Same pattern for the hardware version label.
        /// </summary>
        private async Task<Boolean> updateHardwareVersionLabel()
        {
            String result = await FirmwareManager.Instance.getHardwareVersion();
            _firmwareHardwareLabel.Text = result;
            return true;
        }

        /// <summary>
        /// Two-step read: sends the one-byte code as a read command to the input characteristic,
        /// then reads the reply from the output characteristic. Callers must hold _bleSending. It
        /// returns null during a firmware update or when either step throws.
        /// </summary>
        private async Task<Byte[]> getValue(Byte code)
        {
            if (!isUpdating())
            {
                try
                {
                    // The send is awaited in full here, with no timeout; the callers' races
                    // against a delay provide the bound.
                    await _bleManager.SendReadCommand(BLEConstants.GetCustomUUID(BLEConstants.SERVICE_SELDEREN_COM), BLEConstants.GetCustomUUID(BLEConstants.CHARACTERISTICS_SELDEREN_INPUT), code);
                    return await _bleManager.ReadValues(BLEConstants.GetCustomUUID(BLEConstants.SERVICE_SELDEREN_COM), BLEConstants.GetCustomUUID(BLEConstants.CHARACTERISTICS_SELDEREN_OUTPUT));
                }
                catch (Exception)
                {
                    // Any exception from the send or read becomes null, so callers test for null
                    // instead of catching.
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Single source of the firmware-update flag that guards every send and read on this page.
        /// </summary>
        private bool isUpdating()
        {
            return FirmwareManager.Instance.IsUpdating;
        }

        #region InitializeComponents

        protected override void InitializeBottomBar()
        {
            _homeItem = new BottomBarItem(_resProvider.GetSvgImageFromRes("ic_home.svg"), Strings.Home);
            // Adds a single home item to the bottom bar; its tap handler is attached in
            // InitializeGestureCallbacks.
            _bottomBar.AddItem(_homeItem);
        }

        protected override void InitializeComponents()
        {
            _indicator = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 6
            };

            // BuildView also assigns _settings; whichever runs last decides which stack the
            // settings toggle shows and hides.
            _settings = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0, 8)
            };
        }

        protected override void InitializeGestureCallbacks()
        {
            // Tapping home navigates back with the same true argument that OnUpdatePopupClose
            // passes.
            _homeItem.SetOnTapListener(new OnTapListener(() =>
            {
                OnNavigateBack(true);
            }));
        }
        #endregion

        public void UpdateStatus(String stage, Int32 progress)
        {
            return;
        }
    }
}
