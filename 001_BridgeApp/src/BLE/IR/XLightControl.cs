namespace BridgeApp.BLE.IR
{
    /// <summary>
    /// Controller for 16 DALI groups without colour temperature. The one 16-group product is
    /// tunable white (XLightControlTW), so this remote is picked in ChooserDialog.
    /// </summary>
    public class XLightControl : RemoteBase
    {
        public XLightControl() : base(BLEConstants.SLI_PROTOCOL_IDENTIFIER, 16, 1)
        {
        }

        public static bool IsSupported(string productNr)
        {
            return false;
        }

        private protected override void AddControls()
        {
            AddAllGroups(false);
        }
    }
}
