using System.Collections.Generic;

namespace BridgeApp.BLE.IR
{
    /// <summary>
    /// DALI presence detector with two light channels and one control channel, driven by the
    /// three-channel key pad: per-channel switch, dim and set point, orientation light.
    /// </summary>
    public class PDiDaliC : RemoteBase
    {
        /// <summary>
        /// DeviceHelper's products with 2 light channels and 1 control channel
        /// </summary>
        static readonly HashSet<string> Products = new HashSet<string>
        {
            "EP10425295", "EP10426742", "EP10426759", "EP10426803", "EP10426810"
        };

        public PDiDaliC() : base(BLEConstants.SOLDALIO_PROTOCOL_IDENTIFIER, 2, 1)
        {
        }

        public static bool IsSupported(string productNr)
        {
            return Products.Contains(productNr);
        }

        private protected override void AddControls()
        {
            Trigger("LIGHT_ON_OFF", Mode.User, Channels(true, true), CommandIdentifier.CH1_SWITCH, CommandIdentifier.CH2_SWITCH, CommandIdentifier.CH3_SWITCH).NewGroup = true;
            Trigger("DIM", Mode.User, Channels(true, false), CommandIdentifier.CH1_DIM_PN, CommandIdentifier.CH2_DIM_PN);
            Trigger("LIGHT_4H_ON_OFF", Mode.User, Channels(false, true), CommandIdentifier.CH3_H4_SWITCH);
            CommandSlider("LIGHT_TARGET_VALUE", Mode.User, null, null,
                new[] { "COMMAND_100_LUX_C1", "COMMAND_200_LUX_C1", "COMMAND_300_LUX_C1", "COMMAND_500_LUX_C1", "COMMAND_750_LUX_C1", "COMMAND_2000_LUX_C1" },
                CommandIdentifier.LUX_100, CommandIdentifier.LUX_200, CommandIdentifier.LUX_300, CommandIdentifier.LUX_500, CommandIdentifier.LUX_750, CommandIdentifier.LUX_2000).NewGroup = true;
            Trigger("OFFSET_C2", Mode.User, CommandIdentifier.CH1_EQ_CH2);
            Trigger("SET_ACTUAL_LIGHT_VALUE_AS_SETTINGPOINT", Mode.User, Channels(true, false), CommandIdentifier.CH1_OK, CommandIdentifier.CH2_OK);
            CommandSlider("FOLLOW_UP_TIME", Mode.User, Channels(true, true), null, new[] { "TIME_1_MIN", "TIME_5_MIN", "TIME_10_MIN", "TIME_15_MIN" },
                CommandIdentifier.FOLLOWUP_MIN_1, CommandIdentifier.FOLLOWUP_MIN_5, CommandIdentifier.FOLLOWUP_MIN_10, CommandIdentifier.FOLLOWUP_MIN_15);
            AddOrientationLight();
            Trigger("TESTMODE", Mode.Advanced, CommandIdentifier.TEST_MODE);
            AddResets();
        }
    }
}
