/*
 * Shared part of the 13 remote controls. A remote names its protocol and channel layout (light
 * channels, then control channels, as DeviceHelper counts them) and adds its control elements once:
 * GetControlElements always returns that one dictionary, keyed by each element's commandName, a
 * RemoteStrings key. Every IR code is two bytes, the CommandIdentifier and an argument (the channel
 * number where one identifier serves several channels, else 0), so each command has its own code.
 * Selector entries are CHANNEL_1 commands whose argument is the channel number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.Model;
using BridgeApp.Resources.Values.Remotes;
using BridgeApp.Utils;

namespace BridgeApp.BLE.IR
{
    public abstract class RemoteBase : IRemoteControls, IRemoteIdentifier
    {
        private static readonly string[] LuxKeys = { "COMMAND_10_LUX", "COMMAND_100_LUX", "COMMAND_200_LUX", "COMMAND_250_LUX", "COMMAND_300_LUX", "COMMAND_400_LUX", "COMMAND_500_LUX", "COMMAND_600_LUX", "COMMAND_750_LUX", "COMMAND_800_LUX", "COMMAND_2000_LUX" };
        private static readonly CommandIdentifier[] LuxIds = { CommandIdentifier.LUX_10, CommandIdentifier.LUX_100, CommandIdentifier.LUX_200, CommandIdentifier.LUX_250, CommandIdentifier.LUX_300, CommandIdentifier.LUX_400, CommandIdentifier.LUX_500, CommandIdentifier.LUX_600, CommandIdentifier.LUX_750, CommandIdentifier.LUX_800, CommandIdentifier.LUX_2000 };

        private readonly Dictionary<CommandIdentifier, CommandDescriptor> _codes = new Dictionary<CommandIdentifier, CommandDescriptor>();
        private readonly int _lightChannels;
        private readonly int _controlChannels;
        private List<CommandDescriptor> _channels;
        private Dictionary<string, IInputType> _controls;

        protected RemoteBase(byte protocolIdentifier, int lightChannels, int controlChannels, bool programmingRequired = true)
        {
            ProtocolIdentifier = protocolIdentifier;
            ProgrammingRequired = programmingRequired;
            _lightChannels = lightChannels;
            _controlChannels = controlChannels;
            ProgrammingCommandEnable = Cmd("PROGRAMMER_ON", CommandIdentifier.PROGRAMMER_ON, Mode.Service);
            ProgrammingCommandDisable = Cmd("PROGRAMMER_OFF", CommandIdentifier.PROGRAMMER_OFF, Mode.Service);
        }

        public bool ProgrammingRequired { get; }
        public CommandDescriptor ProgrammingCommandEnable { get; }
        public CommandDescriptor ProgrammingCommandDisable { get; }
        public bool ProgrammingValueCommand { get { return false; } }
        public byte[] ProgrammingCommandEnableValue { get { return BLEConstants.VALUE_STUB; } }
        public byte[] ProgrammingCommandDisableValue { get { return BLEConstants.VALUE_STUB; } }
        public int DelayUnlock { get { return BLEConstants.BLE_PROGRAMMING_MODE_WAIT_START; } }
        public int DelayLock { get { return BLEConstants.BLE_PROGRAMMING_MODE_WAIT_STOP; } }
        public int DelayCommandFinishLong { get { return 2 * BLEConstants.BLE_PROGRAMMING_MODE_WAIT_COMMAND; } }
        public int DelayCommandFinishShort { get { return BLEConstants.BLE_PROGRAMMING_MODE_WAIT_COMMAND; } }
        public byte ProtocolIdentifier { get; }

        public Dictionary<string, IInputType> GetControlElements()
        {
            if (_controls == null)
            {
                _controls = new Dictionary<string, IInputType>();
                AddControls();
            }
            return _controls;
        }

        public CommandIdentifier[] GetIdentifiers()
        {
            GetControlElements();
            return _codes.Keys.ToArray();
        }

        public CommandDescriptor GetIRCode(CommandIdentifier command)
        {
            GetControlElements();
            return _codes.ContainsKey(command) ? _codes[command] : null;
        }

        /// <summary>
        /// Adds the remote's control elements through Add and the helpers below
        /// </summary>
        private protected abstract void AddControls();

        private protected T Add<T>(T input) where T : IInputType
        {
            _controls[input.commandName] = input;
            return input;
        }

        private protected CommandDescriptor Cmd(string key, CommandIdentifier id, Mode mode, int channel = 0)
        {
            var descriptor = new CommandDescriptor(key, new byte[] { (byte)id, (byte)channel }, mode, false);
            if (!_codes.ContainsKey(id))
            {
                _codes[id] = descriptor;
            }
            return descriptor;
        }

        /// <summary>
        /// A value command; range.def holds its current value
        /// </summary>
        private protected CommandDescriptor Val(string key, CommandIdentifier id, Mode mode, int min, int max, int def, int channel = 0)
        {
            var descriptor = Cmd(key, id, mode, channel);
            descriptor.range = new Range(min, max, def);
            return descriptor;
        }

        /// <summary>
        /// A new selector over the light channels, the control channels or both ("Channel 1" ...,
        /// "Switch channel 1" ...)
        /// </summary>
        private protected Selector Channels(bool light, bool control)
        {
            if (_channels == null)
            {
                _channels = new List<CommandDescriptor>();
                for (int i = 1; i <= _lightChannels + _controlChannels; i++)
                {
                    string name = i <= _lightChannels ? SelectorStrings.CHANNEL + " " + i : SelectorStrings.SWITCH_CHANNEL + " " + (i - _lightChannels);
                    _channels.Add(Cmd(name, CommandIdentifier.CHANNEL_1, Mode.User, i));
                }
            }
            int first = light ? 0 : _lightChannels;
            int end = control ? _channels.Count : _lightChannels;
            return new Selector(SelectorStrings.CHANNEL, _channels.GetRange(first, end - first));
        }

        private protected TriggerInput Trigger(string key, Mode mode, CommandIdentifier id, string infoText = "")
        {
            return Add(new TriggerInput(key, Cmd(key, id, mode), mode) { InfoText = infoText });
        }

        /// <summary>
        /// One trigger command per selector entry
        /// </summary>
        private protected TriggerInput Trigger(string key, Mode mode, Selector selector, params CommandIdentifier[] ids)
        {
            return Add(new TriggerInput(key, ids.Select(id => Cmd(key, id, mode)).ToList(), selector, mode));
        }

        /// <summary>
        /// ids holds an on and an off command per selector entry (one pair without a selector)
        /// </summary>
        private protected ToggleInput Toggle(string key, Mode mode, Selector selector, string onKey, string offKey, params CommandIdentifier[] ids)
        {
            var options = new List<List<CommandDescriptor>>();
            for (int i = 0; i < ids.Length; i += 2)
            {
                options.Add(new List<CommandDescriptor>() { Cmd(onKey, ids[i], mode), Cmd(offKey, ids[i + 1], mode) });
            }
            return Add(new ToggleInput(key, options, selector, mode));
        }

        private protected CommandSliderInput CommandSlider(string key, Mode mode, Selector selector, CommandDescriptor toggle, string[] keys, params CommandIdentifier[] ids)
        {
            return Add(new CommandSliderInput(key, ids.Select((id, i) => Cmd(keys[i], id, mode)).ToList(), selector, mode, toggle));
        }

        /// <summary>
        /// One value command per selector entry
        /// </summary>
        private protected IntValueSliderInput IntSlider(string key, Mode mode, Selector selector, UnitConversion conversion, int min, int max, int def, params CommandIdentifier[] ids)
        {
            return Add(new IntValueSliderInput(key, ids.Select(id => Val(key, id, mode, min, max, def)).ToList(), selector, mode, conversion));
        }

        private protected ValueToggleInput ValueToggle(string key, Mode mode, CommandIdentifier id)
        {
            return Add(new ValueToggleInput(key, new List<CommandDescriptor>() { Val(key, id, mode, 0, 1, 0) }, null, mode));
        }

        /// <summary>
        /// The value sent is the index of the chosen text
        /// </summary>
        private protected ValueDropdownInput Dropdown(string key, Mode mode, CommandIdentifier id, params string[] texts)
        {
            var options = new Dictionary<int, string>();
            for (int i = 0; i < texts.Length; i++)
            {
                options[i] = texts[i];
            }
            var descriptors = new List<Tuple<CommandDescriptor, Dictionary<int, string>>>() { Tuple.Create(Val(key, id, mode, 0, texts.Length - 1, 0), options) };
            return Add(new ValueDropdownInput(key, descriptors, null, mode, new List<int>() { 0 }));
        }

        private protected void AddLux(Selector selector)
        {
            CommandSlider("LIGHT_TARGET_VALUE", Mode.User, selector, Cmd("COMMAND_LIGHT_VALUE_READ", CommandIdentifier.READ_LIGHT, Mode.User), LuxKeys, LuxIds).NewGroup = true;
        }

        private protected void AddFollowUp()
        {
            CommandSlider("FOLLOW_UP_TIME", Mode.User, null, Cmd("COMMAND_C1_PULSE", CommandIdentifier.CH1_PULSE, Mode.User),
                new[] { "COMMAND_C1_1MIN", "COMMAND_C1_2MIN", "COMMAND_C1_5MIN", "COMMAND_C1_10MIN", "COMMAND_C1_15MIN" },
                CommandIdentifier.CH1_MIN_1, CommandIdentifier.CH1_MIN_2, CommandIdentifier.CH1_MIN_5, CommandIdentifier.CH1_MIN_10, CommandIdentifier.CH1_MIN_15);
        }

        /// <summary>
        /// Follow-up time of the second (control) channel
        /// </summary>
        private protected void AddFollowUpC2()
        {
            CommandSlider("FOLLOW_UP_SETTINGS", Mode.User, null, Cmd("COMMAND_C2_PULSE", CommandIdentifier.CH2_PULSE, Mode.User),
                new[] { "COMMAND_C2_1MIN", "COMMAND_C2_2MIN", "COMMAND_C2_5MIN", "COMMAND_C2_10MIN", "COMMAND_C2_15MIN" },
                CommandIdentifier.CH2_MIN_1, CommandIdentifier.CH2_MIN_2, CommandIdentifier.CH2_MIN_5, CommandIdentifier.CH2_MIN_10, CommandIdentifier.CH2_MIN_15);
        }

        /// <summary>
        /// The keys of the single-channel key pad
        /// </summary>
        private protected void AddUserKeys()
        {
            Trigger("LIGHT_ON_OFF", Mode.User, CommandIdentifier.LIGHT_SWITCH);
            Trigger("DIM", Mode.User, CommandIdentifier.DIM_PN);
            Trigger("LIGHT_4H_ON_OFF", Mode.User, CommandIdentifier.H4_SWITCH);
        }

        private protected void AddMode()
        {
            Toggle("MODE", Mode.Advanced, null, "COMMAND_AUTOMATIC_FULL", "COMMAND_AUTOMATIC_SEMI", CommandIdentifier.OPERATION_MODE_AUTOMATIC, CommandIdentifier.OPERATION_MODE_SEMI_AUTOMATIC).NewGroup = true;
        }

        private protected void AddResets()
        {
            var reset = Trigger("RESET_PARAMS", Mode.Advanced, CommandIdentifier.RESET, RemoteStrings.RESET_PARAMS_INFO);
            reset.NewGroup = true;
            reset.NotDuringProgramming = true;
            Trigger("FACTORY_RESET", Mode.Advanced, CommandIdentifier.HARD_RESET, RemoteStrings.FACTORY_RESET_INFO).NotDuringProgramming = true;
        }

        private protected void AddOrientationLight()
        {
            CommandSlider("ORIONTATION_LIGHT_SETTINGS", Mode.Advanced, null, Cmd("ORIENTATION_LIGHT", CommandIdentifier.ORIENTATION_TOGGLE, Mode.Advanced),
                new[] { "TIME_1_MIN", "TIME_10_MIN", "TIME_30_MIN", "TIME_60_MIN" },
                CommandIdentifier.ORIENTATION_MIN_1, CommandIdentifier.ORIENTATION_MIN_10, CommandIdentifier.ORIENTATION_MIN_30, CommandIdentifier.ORIENTATION_MIN_60).NewGroup = true;
            Toggle("ORIENTATION_LIGHT_ON_OFF", Mode.Advanced, null, "COMMAND_ON", "COMMAND_OFF", CommandIdentifier.ORIENTATION_ON, CommandIdentifier.ORIENTATION_OFF);
        }

        /// <summary>
        /// The group controller: all groups on, off, dimmed, set and scenes, with colour
        /// temperature and daylight curve when tunableWhite, the device clock, test and resets
        /// </summary>
        private protected void AddAllGroups(bool tunableWhite)
        {
            Trigger("ALLGROUPS_ON", Mode.User, CommandIdentifier.CH1_TO_CH4_ON).NewGroup = true;
            Trigger("ALLGROUPS_OFF", Mode.User, CommandIdentifier.CH1_TO_CH4_OFF);
            Toggle("DIM_START_STOP", Mode.User, null, "START", "STOP", CommandIdentifier.ALL_CHANNELS_DIM_START, CommandIdentifier.ALL_CHANNELS_DIM_STOP);
            IntSlider("ALLGROUPS_LIGHT_OUTPUT_VALUE", Mode.User, null, new UnitConversion(1, "%"), 0, 100, 100, CommandIdentifier.ALL_CHANNLES_LIGHT_INTENSITY);
            Dropdown("ALLGROUPS_CALL_SCENE", Mode.User, CommandIdentifier.SCENE_CALL, Enumerable.Range(1, 16).Select(i => SelectorStrings.SCENE + " " + i).ToArray());
            if (tunableWhite)
            {
                IntSlider("ALLGROUPS_CCT_VALUE", Mode.User, null, new UnitConversion(100, "K"), 27, 65, 40, CommandIdentifier.TUNABLE_WHITE_PANEL).NewGroup = true;
                Trigger("ALLGROUPS_CCT_UP", Mode.User, CommandIdentifier.CCT_DIM_K2);
                Trigger("ALLGROUPS_CCT_DOWN", Mode.User, CommandIdentifier.CCT_DIM_K1);
                Toggle("CCT_DIM", Mode.User, null, "START", "STOP", CommandIdentifier.CCT_DIM_K1_K2_START, CommandIdentifier.CCT_DIM_K1_K2_STOP);
                Add(new BelriRelCurveSelection("SET_BELRIREL_MODE", Val("SET_BELRIREL_MODE", CommandIdentifier.BIOLOGICAL_LIGHT, Mode.User, 0, 255, 0), BelriRelLocationHelper.locationMapping, Mode.User));
            }
            Add(new CalendarInput("CALENDAR", new List<CommandDescriptor>()
            {
                Val("CALENDAR", CommandIdentifier.YEAR_BYTE, Mode.Advanced, 0, 99, 0),
                Val("CALENDAR", CommandIdentifier.MONTH_BYTE, Mode.Advanced, 1, 12, 1),
                Val("CALENDAR", CommandIdentifier.DAY_BYTE, Mode.Advanced, 1, 31, 1),
                Val("CALENDAR", CommandIdentifier.HOUR_BYTE, Mode.Advanced, 0, 23, 0),
                Val("CALENDAR", CommandIdentifier.MINUTE_BYTE, Mode.Advanced, 0, 59, 0),
                Val("CALENDAR", CommandIdentifier.SECOND_BYTE, Mode.Advanced, 0, 59, 0)
            }, Mode.Advanced) { NewGroup = true });
            Trigger("TESTMODE", Mode.Advanced, CommandIdentifier.TEST);
            AddResets();
        }

        /// <summary>
        /// The classic single-channel detector: set point, follow-up time, key pad, mode, LEDs,
        /// test mode and resets
        /// </summary>
        private protected void AddClassic()
        {
            AddLux(null);
            AddFollowUp();
            AddUserKeys();
            AddMode();
            Trigger("LEDS_ON_OFF", Mode.Advanced, CommandIdentifier.LED_SWITCH);
            Trigger("TESTMODE", Mode.Advanced, CommandIdentifier.TEST_MODE);
            AddResets();
        }
    }

    /// <summary>
    /// Shows a raw value times factor with a unit, e.g. 40 as "4000 K"
    /// </summary>
    class UnitConversion : ValueConversion<int>
    {
        private readonly int _factor;
        private readonly string _unit;

        public UnitConversion(int factor, string unit)
        {
            _factor = factor;
            _unit = unit;
        }

        public override string convertedValueToString(int value)
        {
            return value * _factor + " " + _unit;
        }
    }
}
