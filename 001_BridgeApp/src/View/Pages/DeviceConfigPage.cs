/*
 * Shows a device's remote-control inputs in two collapsible lists, User and Advanced, and opens a
 * modal dialog for the tapped input. Dialogs report back through SelectionMade or StoreInput. Both
 * record the input with ProjectParameterManager, and SelectionMade also sends it through
 * CommandManager when a bridge is connected. While the page is on screen, an async loop sends a
 * BLE read command every 60 seconds. A static semaphore serializes these reads across all
 * instances of the page. InitializeComponents must create the toggle headers and lists before
 * BuildView places them in the frame.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;

using BridgeApp.BLE;
using BridgeApp.BLE.IR;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.Model;
using Device = BridgeApp.Model.Device;
using BridgeApp.Resources.Values;
using BridgeApp.Utils;
using BridgeApp.View.ControlElements;
using BridgeApp.View.ControlElements.SceneEditor;
using BridgeApp.View.Controls;
using BridgeApp.View.ItemTemplates;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BridgeApp.View.Pages
{
    /// <summary>
    /// The page passes itself as the IControlElementCallback to every input dialog, so each
    /// dialog's result comes back to this instance.
    /// </summary>
    public class DeviceConfigPage : BaseContentPage, IControlElementCallback
    {
        #region UI

        /// <summary>
        /// The two lists show the same _controls collection split by Mode. The toggle handlers keep
        /// exactly one of them visible.
        /// </summary>
        private ListView _descriptorListUser;
        private ListView _descriptorListAdvanced;
        /// <summary>
        /// The toggles are tappable header rows. The *Text layouts carry the red or gray
        /// background, and the icons show the open or close state set by updateToggles.
        /// </summary>
        private StackLayout _userToggle;
        private StackLayout _advancedToggle;
        private StackLayout _userToggleText;
        private StackLayout _advancedToggleText;
        private StackLayout collectionModeLayout;
        private SvgCachedImage _userToggleIcon;
        private SvgCachedImage _advancedToggleIcon;

        #endregion

        private IRemoteControls _remote;

        private List<CommandDescriptor> _descriptors = new List<CommandDescriptor>();
        /// <summary>
        /// Each entry pairs a display key with its input. The key is passed to the dialog as its
        /// first argument, and the value decides which dialog opens.
        /// </summary>
        private List<KeyValuePair<string, IInputType>> _controls = new List<KeyValuePair<string, IInputType>>();

        private string _title;
        /// <summary>
        /// True between OnAppearing and OnDisappearing. CheckConnection alerts only while it is
        /// set.
        /// </summary>
        private bool onScreen;

        private Device _device;

        private CommandManager _commandManager;
        private ProjectParameterManager _projectParameterManager;

        private Switch collectionMode;

        #region lifecycle management

        /// <summary>
        /// The remote and device are stored before RunLifeCycle, so the overrides it runs can read
        /// _remote, _device and _title.
        /// </summary>
        public DeviceConfigPage(IRemoteControls remote, Device device) : base(true)
        {
            this._remote = remote;
            this._device = device;
            _title = device.name;
            _commandManager = CommandManager.Instance;
            _projectParameterManager = ProjectParameterManager.Instance;
            RunLifeCycle();
        }

        protected override void BuildView()
        {
            // The frame gets an explicit HeightRequest and the lists scroll themselves, so the
            // page-level scroll view is turned off.
            ScrollViewEnabled = false;

            // _controls is filled here, after InitializeComponents has given the lists their Where
            // queries. Those queries are lazy, so they see whatever _controls holds when a list
            // enumerates them.
            foreach (var element in _remote.GetControlElements())
            {
                _controls.Add(element);
            }

            // The height is the screen height minus the action bar and a fixed 96. Android adds
            // side and top margins, and iOS uses none.
            var panel = new Frame()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                Padding = 0,
                BackgroundColor = _resProvider.GetColor(Colors.SolidWhite),
                OutlineColor = _resProvider.GetColor(Colors.FrameShadow),
                CornerRadius = 0f,
                HeightRequest = _resProvider.ScreenHeight - _resProvider.GetDimen(Dimensions.ActionBarHeight) - 96,
                Margin = ResourceProvider.iOS ? (Thickness)0 : new Thickness(16, 48, 16, 0),
                InputTransparent = ResourceProvider.Android, //Android always returns true as hit, wtf?!?
                Content = new StackLayout
                {
                    Spacing = 0,
                    Margin = 6,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Children =
                    {
                        _userToggle,
                        _descriptorListUser,
                        _advancedToggle,
                        _descriptorListAdvanced
                    }
                }
            };

            Content = WrapInViewContainer(panel, true);
            // onScreen is normally still false when the view is first built, so this call alerts
            // only if the page is already showing.
            CheckConnection();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // onScreen must be true before CheckConnection runs, or the not-connected alert would
            // be suppressed.
            onScreen = true;
            // Each appearance starts a new keep-alive loop. The counter in HoldDeviceConnection
            // stops any older loop still waiting in its delay.
            HoldDeviceConnection();
            CheckConnection();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            onScreen = false;
            // Clearing this flag ends the running loop the next time it wakes from its delay, so
            // up to one more cycle may elapse.
            _updateLoopActive = false;
        }

        #endregion

        #region implement abstract methods

        protected override string GetTitle()
        {
            return _title;
        }

        protected override void InitializeBottomBar()
        {
            DefaultBottomBarInitialization();
        }

        protected override void InitializeComponents()
        {
            collectionMode = new Switch()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // The switch writes straight to the shared CommandManager singleton, so multi-program
            // mode applies beyond this page.
            collectionMode.Toggled += (sender, e) =>
            {
                CommandManager.Instance.MultiProgramm = collectionMode.IsToggled;
            };

            // Binding IsEnabled to CommandManager.IsReady greys the switch out while commands are
            // delayed.
            collectionMode.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsReady", BindingMode.Default, null, null, null, CommandManager.Instance));

            collectionModeLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        FontSize = 11,
                        Text = Strings.MULTI_PROGRAM_OFF
                    },
                    collectionMode,
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        FontSize = 11,
                        Text = Strings.MULTI_PROGRAM_ON
                    }
                }
            };

            // RecycleElement reuses cells. ControlItemTemplateSelector picks a template per item,
            // so mixed input types can share one list.
            _descriptorListUser = new DefaultListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                ItemTemplate = new ControlItemTemplateSelector(),
                ItemsSource = _controls.Where(d => d.Value.Mode == Mode.User),
            };
            _descriptorListUser.ItemTapped += OnItemClick;

            _descriptorListAdvanced = new DefaultListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                ItemTemplate = new ControlItemTemplateSelector(),
                ItemsSource = _controls.Where(d => d.Value.Mode == Mode.Advanced),
                IsVisible = false
            };
            _descriptorListAdvanced.ItemTapped += OnItemClick;

            _userToggleText = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(16, 0, 0, 0),
                InputTransparent = true,
                BackgroundColor = _resProvider.GetColor(Colors.OBDAVORed),
                Children =
                {
                    new Label
                    {
                        Text = Strings.User.ToUpper(),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        FontSize = 16,
                        TextColor = _resProvider.GetColor(Colors.SolidWhite)
                    }
                }
            };

            _userToggleIcon = new SvgCachedImage
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Source = _resProvider.GetSvgImageFromRes("ic_close_red.svg"),
                HeightRequest = _resProvider.GetDimen(Dimensions.IconAccordion),
                WidthRequest = _resProvider.GetDimen(Dimensions.IconAccordion)
            };

            _userToggle = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 4, 0, 4),
                Children =
                {
                    _userToggleText,
                    _userToggleIcon
                }
            };

            // Both headers run the same action. Each tap flips both lists, and since User starts
            // visible and Advanced hidden, exactly one stays visible.
            _userToggle.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    _descriptorListUser.IsVisible = !_descriptorListUser.IsVisible;
                    _descriptorListAdvanced.IsVisible = !_descriptorListAdvanced.IsVisible;
                    updateToggles();
                })
            });

            _advancedToggleText = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(16, 0, 0, 0),
                InputTransparent = true,
                BackgroundColor = _resProvider.GetColor(Colors.ToggleGray),
                Children =
                {
                    new Label
                    {
                        Text = Strings.Advanced.ToUpper(),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        FontSize = 16,
                        TextColor = _resProvider.GetColor(Colors.SolidWhite)
                    }
                }
            };

            _advancedToggleIcon = new SvgCachedImage
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Source = _resProvider.GetSvgImageFromRes("ic_open_gray.svg"),
                HeightRequest = _resProvider.GetDimen(Dimensions.IconAccordion),
                WidthRequest = _resProvider.GetDimen(Dimensions.IconAccordion)
            };

            _advancedToggle = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 4, 0, 4),
                Children =
                {
                    _advancedToggleText,
                    _advancedToggleIcon
                }
            };

            _advancedToggle.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    _descriptorListUser.IsVisible = !_descriptorListUser.IsVisible;
                    _descriptorListAdvanced.IsVisible = !_descriptorListAdvanced.IsVisible;
                    updateToggles();
                })
            });
        }

        /// <summary>
        /// Recolors the headers from the User list's visibility alone. The visible section gets red
        /// with a close icon, and the other gets gray with an open icon.
        /// </summary>
        protected void updateToggles()
        {
            if (_descriptorListUser.IsVisible)
            {
                _userToggleText.BackgroundColor = _resProvider.GetColor(Colors.OBDAVORed);
                _userToggleIcon.Source = _resProvider.GetSvgImageFromRes("ic_close_red.svg");
                _advancedToggleText.BackgroundColor = _resProvider.GetColor(Colors.ToggleGray);
                _advancedToggleIcon.Source = _resProvider.GetSvgImageFromRes("ic_open_gray.svg");
            }
            else
            {
                _advancedToggleText.BackgroundColor = _resProvider.GetColor(Colors.OBDAVORed);
                _advancedToggleIcon.Source = _resProvider.GetSvgImageFromRes("ic_close_red.svg");
                _userToggleText.BackgroundColor = _resProvider.GetColor(Colors.ToggleGray);
                _userToggleIcon.Source = _resProvider.GetSvgImageFromRes("ic_open_gray.svg");
            }
        }

        #endregion

        #region connection handling

        /// <summary>
        /// Set true by HoldDeviceConnection and false by OnDisappearing. It stops the loop only on
        /// the loop's next check.
        /// </summary>
        private bool _updateLoopActive = false;
        // Counts the loops started; a loop that is no longer the last one started ends.
        private int _updateLoop = 0;

        /// <summary>
        /// Task.Delay takes milliseconds, so this is one minute between read commands.
        /// </summary>
        private const int UPDATE_CYCLE = 60000;

        /// <summary>
        /// Static, so all instances of this page share it and at most one of their read commands is
        /// in flight at a time.
        /// </summary>
        private static readonly SemaphoreSlim _bleSending = new SemaphoreSlim(1, 1);

        private async void HoldDeviceConnection()
        {
            _updateLoopActive = true;
            // For example, page shown (loop 1), hidden, then shown again (loop 2). When loop 1
            // wakes, _updateLoopActive is true again but 1 != 2, so it ends and only loop 2 keeps
            // sending.
            var loop = ++_updateLoop;

            while (_updateLoopActive && loop == _updateLoop)
            {
                try
                {
                    // The wait has no timeout. A read that never completes would block every later
                    // read from every instance of the page.
                    await _bleSending.WaitAsync();
                    await _bleManager.SendReadCommand(
                        BLEConstants.GetCustomUUID(BLEConstants.SERVICE_SELDEREN_COM),
                        BLEConstants.GetCustomUUID(BLEConstants.CHARACTERISTICS_SELDEREN_INPUT),
                        48);
                }
                finally
                {
                    // Released in finally so a failed read does not leave the semaphore held for
                    // later cycles.
                    _bleSending.Release();
                }

                // The delay is outside the semaphore, so other sends are not blocked while this
                // loop sleeps.
                await Task.Delay(UPDATE_CYCLE);
            }
        }

        public override void DeviceDisconnected()
        {
            base.DeviceDisconnected();
            // A disconnect while visible shows the not-connected alert immediately.
            CheckConnection();
        }

        private void CheckConnection()
        {
            // A null bridge means no BLE connection. The alert is skipped while the page is off
            // screen.
            if (_bleManager.bridge == null && onScreen)
            {
                DisplayAlert(Strings.NotConnectedAlertTitle, Strings.NotConnectedAlertContent, Strings.OK);
            }
        }

        private async void OnItemClick(object sender, ItemTappedEventArgs e)
        {

            // Items in both lists come from _controls, so every tapped item is a key/value pair of
            // display key and input.
            KeyValuePair<string, IInputType> control = (KeyValuePair<string, IInputType>)e.Item;

            // The checks run in order. In multi-program mode, an input flagged
            // NotDuringProgramming is ignored first, before the ready check.
            if (CommandManager.Instance.MultiProgramm && control.Value.NotDuringProgramming)
            {
                // don't allow disabled programming or challenge input during programming
            }
            else if (_bleManager.bridge != null && !_commandManager.IsReady)
            {
                // Shown only when connected but CommandManager is still waiting. When
                // disconnected, the dialogs open anyway, and SelectionMade only stores the input.
                await DisplayAlert(Strings.DelayTitle, BuildDelayString(), Strings.OK);
            }
            else
            {
                //Control channel count must rise with each additional light channel, so BLE mapping is right
                int lightChannels = DeviceHelper.getLightChannelCount(_device.deviceOrderNumber);
                int controlChannels = DeviceHelper.getControlChannelCount(_device.deviceOrderNumber);
                // -1 means no channel count is known. Light and control counts are added, so light
                // 2 with control 3 gives 5, light 2 with control -1 gives 2, and both -1 stays -1.
                int selectorCount = -1;

                if (lightChannels > -1)
                {
                    if (controlChannels > -1)
                        selectorCount = lightChannels + controlChannels;
                    else
                        selectorCount = lightChannels;
                }
                else if (controlChannels > -1)
                {
                    selectorCount = controlChannels;
                }
                //else neither defined, so keep "-1" and skip

                if (control.Value is ToggleInput)
                {
                    // These are separate if statements, not else-if. Every type check that matches
                    // opens its dialog, awaiting each one before the next.
                    await _navigationListener.DisplayModalDialog(new ToggleInputDialog(control.Key, (ToggleInput)control.Value, this, selectorCount));
                }
                if (control.Value is TriggerInput)
                {
                    await _navigationListener.DisplayModalDialog(new TriggerInputDialog(control.Key, (TriggerInput)control.Value, this, selectorCount));
                }
                if (control.Value is CommandSliderInput)
                {
                    await _navigationListener.DisplayModalDialog(new CommandSliderInputDialog(control.Key, (CommandSliderInput)control.Value, this, selectorCount));
                }
                if (control.Value is IntValueSliderInput)
                {
                    await _navigationListener.DisplayModalDialog(new IntValueSliderInputDialog(control.Key, (IntValueSliderInput)control.Value, this, selectorCount));
                }
                if (control.Value is ValueToggleInput)
                {
                    await _navigationListener.DisplayModalDialog(new ValueToggleInputDialog(control.Key, (ValueToggleInput)control.Value, this, selectorCount));
                }
                if (control.Value is ValueDropdownInput)
                {
                    await _navigationListener.DisplayModalDialog(new ValueDropdownInputDialog(control.Key, (ValueDropdownInput)control.Value, this, selectorCount));
                }
                if (control.Value is SelectorValueToggleInput)
                {
                    await _navigationListener.DisplayModalDialog(new SelectorValueToggleInputDialog(control.Key, (SelectorValueToggleInput)control.Value, this, selectorCount));
                }
                if (control.Value is BitToggleInput)
                {
                    await _navigationListener.DisplayModalDialog(new BitToggleInputDialog(control.Key, (BitToggleInput)control.Value, this, selectorCount));
                }
                if (control.Value is MappingInput)
                {
                    // Mapping, calendar, curve and scene dialogs are built without the selector
                    // count.
                    await _navigationListener.DisplayModalDialog(new MappingInputDialog(control.Key, (MappingInput)control.Value, this));
                }
                if (control.Value is CalendarInput)
                {
                    await _navigationListener.DisplayModalDialog(new CalendarInputDialog(control.Key, (CalendarInput)control.Value, this));
                }
                if (control.Value is BelriRelCurveSelection)
                {
                    await _navigationListener.DisplayModalDialog(new BelriRelCurveSelectionDialog(control.Key, (BelriRelCurveSelection)control.Value, this));
                }
                if (control.Value is SceneEditorInput)
                {
                    // The flag tells the scene editor whether the device has a relation ID.
                    await _navigationListener.DisplayModalDialog(new SceneEditorDialog(control.Key, (SceneEditorInput)control.Value, this, _device.deviceRelationID != null));
                }
            }

        }

        /// <summary>
        /// Show countdown in delay popup
        /// </summary>
        /// <returns></returns>
        private string BuildDelayString()
        {
            string delayMessage = "";
            // isReadyIn is the remaining wait. Only its Hours, Minutes and Seconds components are
            // used, so whole days are left out.
            TimeSpan timeSpan = _commandManager.isReadyIn;

            // Each unit is added only when non-zero and is pluralized above one. For example, 45
            // seconds gives "45 " + Seconds, and exactly one minute gives "1 " + Minute.
            if (timeSpan.Hours > 0)
            {
                delayMessage += timeSpan.Hours + " " + (timeSpan.Hours > 1 ? Strings.Hours : Strings.Hour);
            }

            if (timeSpan.Minutes > 0)
            {
                delayMessage += timeSpan.Minutes + " " + (timeSpan.Minutes > 1 ? Strings.Minutes : Strings.Minute);
            }

            if (timeSpan.Seconds > 0)
            {
                delayMessage += timeSpan.Seconds + " " + (timeSpan.Seconds > 1 ? Strings.Seconds : Strings.Second);
            }
            else if (delayMessage == "")
            {
                // A wait below one second would otherwise give an empty text, so it is rounded up
                // to "1 " + Second.
                delayMessage += 1 + " " + Strings.Second;
            }

            // The unit text is placed into the localized DelayMessage format.
            return string.Format(Strings.DelayMessage, delayMessage);
        }

        protected override void InitializeGestureCallbacks()
        {
        }

        public void SelectionMade(IInputType input)
        {
            // The input is recorded for the device first, whether or not a bridge is connected.
            _projectParameterManager.handleCommand(_device, input);
            // Without a bridge, nothing is sent and the input is only stored.
            if (_bleManager.bridge != null)
            {
                _commandManager.HandleInput(_remote, input, true);
            }
        }

        public void StoreInput(IInputType input)
        {
            // Records the input without sending anything over BLE, for dialogs that only persist a
            // value.
            _projectParameterManager.handleCommand(_device, input);
        }

        #endregion
    }
}
