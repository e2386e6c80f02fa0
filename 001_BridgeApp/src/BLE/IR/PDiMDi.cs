namespace BridgeApp.BLE.IR
{
    /// <summary>
    /// Single-channel presence detector with the classic key pad. No product number fits only this
    /// remote, so it is picked in ChooserDialog.
    /// </summary>
    public class PDiMDi : RemoteBase
    {
        public PDiMDi() : base(BLEConstants.TALMETO_PROTOCOL_IDENTIFIER, 1, 0)
        {
        }

        public static bool IsSupported(string productNr)
        {
            return false;
        }

        private protected override void AddControls()
        {
            AddClassic();
        }
    }
}
