/*
 * Shows a connected bridge's battery charge and power level, and offers a connection switch and a
 * link to the bridge configuration page. InitializeComponents builds the header and BuildView
 * builds the rest of the layout. OnAppearing reads the power level once and then starts a loop
 * that polls the battery about every second, holding the shared App.updateBridgeValues lock around
 * each read. Tapping the power row opens a ChangeValueDialog with this page as its callback, and
 * OnValueChanged writes the chosen value and reads it back. The user's switch and the
 * DeviceConnected/DeviceDisconnected events keep the label, icon and tap handler in step, and also
 * stop or restart polling.
 */
using BridgeApp.BLE;
using BridgeApp.BLE.IR;
using BridgeApp.Firmware;
using BridgeApp.Model;
using BridgeApp.Resources.Values;
using BridgeApp.View.Controls;
using BridgeApp.View.DialogPages;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Services;
using System;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using Strings = BridgeApp.Resources.Values.Strings;
using Values = BridgeApp.Resources.Values;

namespace BridgeApp.View.Pages
{
    public class BridgePreferencePage : BaseContentPage, ChangeValueDialog.Callback
    {
        private CardViewHeader _header;
        private Label connectionLbl;
        private Label batteryLbl;
        private Label irPowerLbl;
        private Label firmwareLbl;
        private Switch connectionSwitch;
        private SvgCachedImage prefImage;
        private SvgCachedImage irPowerImage;
        private BottomBarItem _homeItem;

        /// <summary>
        /// Last raw reply to read command 22. Each read replaces it with an empty array first, so a
        /// failed read leaves a reply that no length check accepts.
        /// </summary>
        private byte[] irPowerLevel;
        /// <summary>
        /// Each updateValues call sets this. OnDisappearing and DeviceDisconnected clear it, which
        /// ends any running loop at its next check.
        /// </summary>
        private bool _updateLoopActive;
        // Counts the loops started; a loop that is no longer the last one started ends.
        private int _updateLoop;

        /// <summary>
        /// Milliseconds a polling pass waits for the battery read before it moves on.
        /// </summary>
        private const int TASK_TIMEOUT = 500;
        /// <summary>
        /// Milliseconds between polling passes. The wait happens after the lock is released.
        /// </summary>
        private const int UPDATE_CYCLE = 1000;

        public BridgePreferencePage() : base(false)
        {
        }

        /// <summary>
        /// Relies on InitializeComponents having already created _header, because the header is
        /// placed as the first child of the layout.
        /// </summary>
        protected override void BuildView()
        {
            // Shows "0%" only until the first battery read sets a percentage or the unknown text.
            batteryLbl = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(2),
                Text = "0%",
                TextColor = _resProvider.GetColor(Values.Colors.PrimaryTextColor)
            };

            irPowerLbl = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(2),
                Text = "0%",
                TextColor = _resProvider.GetColor(Values.Colors.PrimaryTextColor)
            };

            irPowerImage = new SvgCachedImage
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Source = _resProvider.GetSvgImageFromRes("ic_right_arrow.svg"),
                HeightRequest = _resProvider.GetDimen(Values.Dimensions.IconSizeMedium),
                WidthRequest = _resProvider.GetDimen(Values.Dimensions.IconSizeMedium),
                Margin = new Thickness(4, 0, 4, 0)
            };

            prefImage = new SvgCachedImage
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = _resProvider.GetDimen(Values.Dimensions.DefaultIconSize),
                HeightRequest = _resProvider.GetDimen(Values.Dimensions.DefaultIconSize),
                Source = _resProvider.GetSvgImageFromRes("ic_bridge_prefs_active.svg")
            };

            connectionLbl = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(2),
                Text = Strings.Disconnect,
                TextColor = _resProvider.GetColor(Values.Colors.PrimaryTextColor)
            };

            // Starts switched on, matching the active icon and the "Disconnect" label set above.
            connectionSwitch = new Switch
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(2),
                IsToggled = true
            };

            // Subscribed after the initializer set IsToggled, so the initial value does not run
            // ConnectionToggle.
            connectionSwitch.Toggled += ConnectionToggle;

            // This first handler is also removed when the connection is switched off, because that
            // path clears every recognizer on the image.
            prefImage.GestureRecognizers.Add(new TapGestureRecognizer(_ =>
            {
                _navigationListener.ChangePage(new BridgeConfigPage(), true);
            }));

            // The label and the arrow icon both open the same power dialog.
            irPowerLbl.GestureRecognizers.Add(new TapGestureRecognizer(_ =>
            {
                OpenIrPowerSelection();
            }));

            irPowerImage.GestureRecognizers.Add(new TapGestureRecognizer(_ =>
            {
                OpenIrPowerSelection();
            }));

            firmwareLbl = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(2),
                Text = "Call Firmware update",
                TextColor = _resProvider.GetColor(Values.Colors.PrimaryTextColor)
            };

            Frame root = new Frame
            {
                VerticalOptions = LayoutOptions.Start,
                HasShadow = false,
                Padding = 0,
                BackgroundColor = _resProvider.GetColor(Values.Colors.SolidWhite),
                OutlineColor = _resProvider.GetColor(Values.Colors.FrameShadow),
                CornerRadius = 0,
                Margin = new Thickness(16, 48, 16, -8),
                InputTransparent = ResourceProvider.Android
            };

            // Card content from top to bottom: header, battery row, power row, connection row,
            // then the config icon with its caption.
            StackLayout layout = new StackLayout
            {
                Margin = 1,
                Spacing = 0,
                Children =
                {
                    _header,
                    new StackLayout
                    {
                        Spacing = 4,
                        Margin = new Thickness(16, 24),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Orientation = StackOrientation.Horizontal,
                                Spacing = 0,
                                Margin = new Thickness(0, 12),
                                Children =
                                {
                                    new Label
                                    {
                                        HorizontalOptions = LayoutOptions.Start,
                                        Margin = new Thickness(2),
                                        Text = Strings.ChargingState,
                                        TextColor = _resProvider.GetColor(Values.Colors.PrimaryTextColor)
                                    },
                                    batteryLbl,
                                    new StackLayout
                                    {
                                        HorizontalOptions = LayoutOptions.End,
                                        Orientation = StackOrientation.Horizontal,
                                        Spacing = 0,
                                        Margin = new Thickness(16, 4),
                                    }
                                }
                            },
                            new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Orientation = StackOrientation.Horizontal,
                                Spacing = 0,
                                Margin = new Thickness(0, 12),
                                Children =
                                {
                                    new Label
                                    {
                                        HorizontalOptions = LayoutOptions.Start,
                                        Margin = new Thickness(2),
                                        Text = Strings.BLEPower,
                                        TextColor = _resProvider.GetColor(Values.Colors.PrimaryTextColor)
                                    },
                                    irPowerLbl,
                                    irPowerImage
                                }
                            },
                            new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Orientation = StackOrientation.Horizontal,
                                Spacing = 0,
                                Margin = new Thickness(0, 12),
                                Children =
                                {
                                    connectionLbl,
                                    connectionSwitch,
                                    new StackLayout
                                    {
                                        HorizontalOptions = LayoutOptions.End,
                                        Orientation = StackOrientation.Horizontal,
                                        Spacing = 0,
                                        Margin = new Thickness(16, 4)
                                    }
                                }
                            },
                            new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Spacing = 16,
                                Margin = new Thickness(0, 12),
                                Children =
                                {
                                    prefImage,
                                    new Label
                                    {
                                        VerticalOptions = LayoutOptions.Center,
                                        HorizontalOptions = LayoutOptions.Center,
                                        TextColor = _resProvider.GetColor(Values.Colors.PrimaryTextColor),
                                        Text = Strings.SettingsAndInfo
                                    }
                                }
                            }
                        }
                    }
                }
            };

            root.Content = layout;
            Content = WrapInViewContainer(root, true);
        }

        /// <summary>
        /// Asks the FirmwareManager singleton to check for new firmware.
        /// </summary>
        private void CallUpdateTest()
        {
            FirmwareManager.Instance.checkForNewFirmware();
        }

        /// <summary>
        /// Builds a descriptor for command 22 and seeds the dialog with the last value the bridge
        /// reported. For a reply such as {22, 1, 80, 0}, the dialog starts at 80. For any other
        /// reply it starts at 50. Because this page is the dialog's callback, the chosen value
        /// comes back through OnValueChanged.
        /// </summary>
        private async void OpenIrPowerSelection()
        {
            CommandDescriptor descriptor = new CommandDescriptor(
                Strings.BLEPower,
                new byte[] {22},
                Mode.User,
                false
            );
            int value = 50;
            if (irPowerLevel.Length > 3 && irPowerLevel[0] == 22)
            {
                value = irPowerLevel[2];
            }

            // The selectable range is 5 to 100, so every value the dialog can return fits in one
            // byte.
            descriptor.range = new Range(5, 100, value);
            // The 5 and the " %" suffix are passed on to the dialog together with the explanatory
            // message.
            await _navigationListener.DisplayModalDialog(new ChangeValueDialog(descriptor, this, 5, Strings.IrPowerMessage, " %"));
        }

        /// <summary>
        /// Closes the dialog before acting on its result. Only code 22 sends a write, in the form
        /// {22, 1, value}, so choosing 75 sends {22, 1, 75}. Send errors are ignored here.
        /// </summary>
        public async void OnValueChanged(CommandDescriptor descriptor, int value)
        {
            await PopupNavigation.Instance.PopAsync(true);
            byte code = descriptor.code[0];
            if (code == 22)
            {
                string serviceUUID = BLEConstants.GetCustomUUID(BLEConstants.SERVICE_SELDEREN_COM);
                string characteristicsUUID = BLEConstants.GetCustomUUID(BLEConstants.CHARACTERISTICS_SELDEREN_INPUT);
                byte[] command = new byte[]
                {
                    22, 1, (byte) (value & 0xFF)
                };
                try
                {
                    await _bleManager.SendCustomBridgeCommand(serviceUUID, characteristicsUUID, command);
                }
                catch
                {
                }
            }
            // Reads the power level back in every case, including a failed send, so the label
            // shows what the bridge itself reports.
            try
            {
                await updateIRPowerStatus();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Awaits the power read before polling starts, so the two reads do not overlap at this
        /// point.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                await updateIRPowerStatus();
            }
            catch
            {
            }
            // Not awaited. It runs until its first await and then returns, and the loop keeps
            // running in the background.
            updateValues();
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // The loop ends at its next condition check, after any delay already in progress has
            // finished.
            _updateLoopActive = false;
        }

        /// <summary>
        /// Each call takes a new loop number from _updateLoop. An older loop sees that the counter
        /// has moved on and exits. For example, if DeviceConnected calls this while loop 3 is
        /// running, loop 4 starts and loop 3 stops after its current pass.
        /// </summary>
        private async void updateValues()
        {
            _updateLoopActive = true;
            var loop = ++_updateLoop;
            while (_updateLoopActive && loop == _updateLoop)
            {
                try
                {
                    // App.updateBridgeValues is shared across the app. Holding it keeps this
                    // battery read from interleaving with other users of the same bridge
                    // characteristics. The finally block releases it even if a read throws.
                    await App.updateBridgeValues.WaitAsync();
                    // Waits at most TASK_TIMEOUT for the read. A slower read keeps running after
                    // the loop moves on.
                    await Task.WhenAny(
                        updateBatteryStatus(),
                        Task.Delay(TASK_TIMEOUT)
                    );
                    updateBatteryStatus();
                }
                finally
                {
                    App.updateBridgeValues.Release();
                }

                await Task.Delay(UPDATE_CYCLE);
            }
        }

        /// <summary>
        /// Writes request 22 to the input characteristic and then reads the answer from the output
        /// characteristic. A reply is accepted only if it is longer than three bytes and starts
        /// with 22, and byte 2 then holds the percentage. Otherwise the label falls back to "50 %".
        /// The finally block updates the label even when an exception escapes to the caller.
        /// </summary>
        private async Task<bool> updateIRPowerStatus()
        {
            // Cleared first so that a failed read cannot leave the previous reply in place for
            // OpenIrPowerSelection.
            irPowerLevel = new byte[] { };
            try
            {
                await _bleManager.SendReadCommand(BLEConstants.GetCustomUUID(BLEConstants.SERVICE_SELDEREN_COM),
                    BLEConstants.GetCustomUUID(BLEConstants.CHARACTERISTICS_SELDEREN_INPUT), 22);
                irPowerLevel = await _bleManager.ReadValues(BLEConstants.GetCustomUUID(BLEConstants.SERVICE_SELDEREN_COM),
                    BLEConstants.GetCustomUUID(BLEConstants.CHARACTERISTICS_SELDEREN_OUTPUT));
            }
            finally
            {
                if (irPowerLevel != null && irPowerLevel.Length > 3 && irPowerLevel[0] == 22)
                {
                    irPowerLbl.Text = $"{irPowerLevel[2]} %";
                }
                else
                {
                    irPowerLbl.Text = "50 %";
                }
            }
            return true;
        }

        /// <summary>
        /// Same request and reply pattern as updateIRPowerStatus, using code 48, but exceptions are
        /// caught here so the polling loop keeps going. A reply of {48, x, 73, y} shows "73 %". A
        /// zero in byte 2, a short reply or a different first byte shows the unknown text.
        /// </summary>
        private async Task<bool> updateBatteryStatus()
        {
            byte[] batteryLevel = new byte[] { };
            try
            {
                await _bleManager.SendReadCommand(BLEConstants.GetCustomUUID(BLEConstants.SERVICE_SELDEREN_COM),
                BLEConstants.GetCustomUUID(BLEConstants.CHARACTERISTICS_SELDEREN_INPUT), 48);
                batteryLevel = await _bleManager.ReadValues(BLEConstants.GetCustomUUID(BLEConstants.SERVICE_SELDEREN_COM),
                    BLEConstants.GetCustomUUID(BLEConstants.CHARACTERISTICS_SELDEREN_OUTPUT));
            }
            catch (Exception e)
            {
            }
            finally
            {
                if (batteryLevel != null && batteryLevel.Length > 3 && batteryLevel[0] == 48 && batteryLevel[2] > 0)
                {
                    batteryLbl.Text = $"{batteryLevel[2]} %";
                }
                else
                {
                    batteryLbl.Text = Strings.UnknownValue;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs only for the user's own switch changes, because the connection events detach this
        /// handler while they set the switch. Switching on restores the active icon and the link to
        /// the config page and reconnects. Switching off clears all tap handlers on the image and
        /// disconnects. Each add follows a switch-off that cleared the list, so the image keeps a
        /// single handler.
        /// </summary>
        void ConnectionToggle(object sender, ToggledEventArgs e)
        {
            if (connectionSwitch.IsToggled)
            {
                connectionLbl.Text = Strings.Disconnect;
                prefImage.Source = _resProvider.GetSvgImageFromRes("ic_bridge_prefs_active.svg");
                prefImage.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(_ =>
                    {
                        // This handler resolves the page through GetInstance, whereas the handler
                        // added in BuildView creates a new BridgeConfigPage.
                        _navigationListener.ChangePage(GetInstance(typeof(BridgeConfigPage)), true);
                    })
                });
                _bleManager.ReConnect();
            }
            else
            {
                connectionLbl.Text = Strings.Connect;
                prefImage.Source = _resProvider.GetSvgImageFromRes("ic_bridge_prefs.svg");
                prefImage.GestureRecognizers.Clear();
                _bleManager.Disconnect();
            }
        }

        /// <summary>
        /// Brings the switch back on without running ConnectionToggle, so no second ReConnect is
        /// issued. It then applies the same label, icon and tap-handler changes as switching on.
        /// </summary>
        public override void DeviceConnected(Bridge bridge)
        {
            if (!connectionSwitch.IsToggled)
            {
                connectionSwitch.Toggled -= ConnectionToggle;
                connectionSwitch.IsToggled = true;
                connectionSwitch.Toggled += ConnectionToggle;

                connectionLbl.Text = Strings.Disconnect;
                prefImage.Source = _resProvider.GetSvgImageFromRes("ic_bridge_prefs_active.svg");
                prefImage.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(_ =>
                    {
                        _navigationListener.ChangePage(GetInstance(typeof(BridgeConfigPage)), true);
                    })
                });
            }
            // Restarts polling only while the page is attached to a parent.
            if (Parent != null)
                updateValues();
        }

        /// <summary>
        /// Stops polling and mirrors the switch-off state. Because the handler is detached while
        /// the switch changes, Disconnect is not called again.
        /// </summary>
        public override void DeviceDisconnected()
        {
            base.DeviceDisconnected();
            _updateLoopActive = false;
            if (connectionSwitch.IsToggled)
            {
                connectionSwitch.Toggled -= ConnectionToggle;
                connectionSwitch.IsToggled = false;
                connectionSwitch.Toggled += ConnectionToggle;

                connectionLbl.Text = Strings.Connect;
                prefImage.Source = _resProvider.GetSvgImageFromRes("ic_bridge_prefs.svg");
                prefImage.GestureRecognizers.Clear();
            }
        }

        protected override string GetTitle()
        {
            // The bridge name from the BLE manager also becomes the header title through
            // InitializeComponents.
            return _bleManager.bridge.name;
        }

        /// <summary>
        /// Creates the only bottom bar item. InitializeGestureCallbacks depends on _homeItem
        /// already existing.
        /// </summary>
        protected override void InitializeBottomBar()
        {
            _homeItem = new BottomBarItem(
                _resProvider.GetSvgImageFromRes("ic_home.svg"),
                Strings.Home
            );
            _bottomBar.AddItem(_homeItem);
        }

        /// <summary>
        /// The header is not editable and has no options menu, but its name-change event is still
        /// wired to OnNameChanged.
        /// </summary>
        protected override void InitializeComponents()
        {
            _header = new CardViewHeader(true)
            {
                Title = GetTitle(),
                HasOptionsMenu = false,
                OptionsImage = _resProvider.GetSvgImageFromRes("ic_update.svg"),
                Description = Strings.SettingsAndInfo,
                Editable = false
            };
            _header.OnNameChanged += OnNameChanged;
        }

        /// <summary>
        /// Ignores blank names. Otherwise it builds an 18-byte command with 90 in byte 0 and the
        /// UTF-8 bytes of the name from byte 1 on. The name is first cut to 18 characters, and at
        /// most 16 encoded bytes are copied. For "Garden", bytes 1 to 6 hold the name and bytes 7
        /// to 17 stay zero.
        /// </summary>
        private async void OnNameChanged(string name)
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                string nameToSend = name.Length > 18 ? name.Substring(0, 18) : name;
                string serviceUUID = BLEConstants.GetCustomUUID(BLEConstants.SERVICE_SELDEREN_COM);
                string characteristicsUUID = BLEConstants.GetCustomUUID(BLEConstants.CHARACTERISTICS_SELDEREN_INPUT);
                byte[] command = new byte[1 + 16 + 1];
                command[0] = 90;
                byte[] nameBytes = Encoding.UTF8.GetBytes(nameToSend.ToCharArray());
                Array.Copy(nameBytes, 0, command, 1, Math.Min(nameBytes.Length, 16));
                try
                {
                    await _bleManager.SendCustomBridgeCommand(serviceUUID, characteristicsUUID, command);
                }
                finally
                {
                }
            }
        }

        protected override void InitializeGestureCallbacks()
        {
            // The home item acts as a back navigation rather than opening a separate page.
            _homeItem.SetOnTapListener(new OnTapListener(() =>
            {
                OnNavigateBack(true);
            }));
        }
    }
}
