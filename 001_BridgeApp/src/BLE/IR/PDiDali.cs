using System.Collections.Generic;

namespace BridgeApp.BLE.IR
{
    /// <summary>
    /// DALI presence detector with one light and one control channel: the classic key pad plus the
    /// control channel's follow-up time and the set point taken from the present light.
    /// </summary>
    public class PDiDali : RemoteBase
    {
        /// <summary>
        /// DeviceHelper's products with 1 light and 1 control channel
        /// </summary>
        static readonly HashSet<string> Products = new HashSet<string>
        {
            "EP10425042", "EP10425288", "EP10425301", "EP10425332", "EP10426728", "EP10426735", "EP10427763", "EP10428500", "EP10428524"
        };

        public PDiDali() : base(BLEConstants.SOLDALIO_PROTOCOL_IDENTIFIER, 1, 1)
        {
        }

        public static bool IsSupported(string productNr)
        {
            return Products.Contains(productNr);
        }

        private protected override void AddControls()
        {
            AddClassic();
            AddFollowUpC2();
            Trigger("SET_ACTUAL_LIGHT_VALUE_AS_SETTINGPOINT", Mode.Advanced, CommandIdentifier.SAVE_INTENSITY_TO_SETPOINT);
        }
    }
}
