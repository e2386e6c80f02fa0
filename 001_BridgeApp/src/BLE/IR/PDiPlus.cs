using System.Collections.Generic;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.Resources.Values.Remotes;

namespace BridgeApp.BLE.IR
{
    /// <summary>
    /// Two-channel regulating presence detector with two control channels: per-channel light,
    /// power and dimming, set point, follow-up times, switch inputs, light sensor calibration,
    /// motion sensor and signal LEDs.
    /// </summary>
    public class PDiPlus : RemoteBase
    {
        /// <summary>
        /// DeviceHelper's products with 2 light and 2 control channels
        /// </summary>
        static readonly HashSet<string> Products = new HashSet<string>
        {
            "EP10426155", "EP10426162", "EP10426445", "EP10426452", "EP10426469", "EP10426476", "EP10426483", "EP10426490",
            "EP10427206", "EP10427213", "EP10427220", "EP10427374", "EP10427404", "EP10427428", "EP10427435", "EP10427442",
            "EP10427459", "EP10427787", "EP10427794", "EP10427824", "EP10451706", "EP10451713", "EP10451768", "EP10451775",
            "EP10460104", "EP10460111", "EP10460128", "EP10460135", "EP10460142"
        };

        public PDiPlus() : base(BLEConstants.TALMETO_PROTOCOL_IDENTIFIER, 2, 2)
        {
        }

        public static bool IsSupported(string productNr)
        {
            return Products.Contains(productNr);
        }

        private protected override void AddControls()
        {
            Toggle("LIGHT_ON_OFF", Mode.User, Channels(true, false), "COMMAND_ON", "COMMAND_OFF",
                CommandIdentifier.CH1_ON, CommandIdentifier.CH1_OFF, CommandIdentifier.CH2_ON, CommandIdentifier.CH2_OFF).NewGroup = true;
            IntSlider("LIGHT_POWER", Mode.User, Channels(true, false), new UnitConversion(1, "%"), 0, 100, 100, CommandIdentifier.CH1_LIGHT_INTENSITY, CommandIdentifier.CH2_LIGHT_INTENSITY);
            Toggle("DIM_START_STOP", Mode.User, Channels(true, false), "START", "STOP",
                CommandIdentifier.CH1_DIM, CommandIdentifier.CH1_DIM_STOP, CommandIdentifier.CH2_DIM, CommandIdentifier.CH2_DIM_STOP);
            AddLux(Channels(true, false));
            AddFollowUp();
            AddFollowUpC2();
            Add(new SelectorValueToggleInput("SWITCH_CONNECTED", new List<CommandDescriptor>()
            {
                Cmd("SWITCH_CONNECTED", CommandIdentifier.SWITCH_ENABLE, Mode.User), Cmd("SWITCH_NOT_CONNECTED", CommandIdentifier.SWITCH_DISABLE, Mode.User)
            }, Channels(false, true), Mode.User));
            AddMode();
            Trigger("SET_ACTUAL_LIGHT_VALUE_AS_SETTINGPOINT", Mode.Advanced, CommandIdentifier.SAVE_INTENSITY_TO_SETPOINT);
            Trigger("CALIBRATION_START", Mode.Advanced, CommandIdentifier.LIGHTSENSOR_CALIBRATION_START).NewGroup = true;
            Trigger("CALIBRATION_TAKE_VALUE", Mode.Advanced, CommandIdentifier.LIGHTSENSOR_SEND_VALUE);
            Trigger("CALIBRATION_STOP", Mode.Advanced, CommandIdentifier.LIGHTSENSOR_CALIBRATION_STOP);
            ValueToggle("MOVEMENT_DETECTION", Mode.Advanced, CommandIdentifier.MOTION_SENSOR).NewGroup = true;
            Dropdown("PIR_SENSITIVITY", Mode.Advanced, CommandIdentifier.SENSIBILITY, RemoteStrings.PIR_25, RemoteStrings.PIR_50, RemoteStrings.PIR_75, RemoteStrings.PIR_MAX);
            Toggle("LEDS_ON_OFF", Mode.Advanced, null, "COMMAND_ON", "COMMAND_OFF", CommandIdentifier.SIGNAL_LEDS_ON, CommandIdentifier.SIGNAL_LEDS_OFF);
            Trigger("TESTMODE", Mode.Advanced, CommandIdentifier.TEST_MODE);
            AddResets();
        }
    }
}
