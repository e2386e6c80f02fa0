using System.Collections.Generic;

namespace BridgeApp.BLE.IR
{
    /// <summary>
    /// Tunable-white controller for 16 DALI groups: all groups with colour temperature, daylight
    /// curve, scenes and the device clock.
    /// </summary>
    public class XLightControlTW : RemoteBase
    {
        /// <summary>
        /// DeviceHelper's product with 16 light channels (groups) and 1 control channel
        /// </summary>
        static readonly HashSet<string> Products = new HashSet<string> { "EP10428111" };

        public XLightControlTW() : base(BLEConstants.SLI_PROTOCOL_IDENTIFIER, 16, 1)
        {
        }

        public static bool IsSupported(string productNr)
        {
            return Products.Contains(productNr);
        }

        private protected override void AddControls()
        {
            AddAllGroups(true);
        }
    }
}
