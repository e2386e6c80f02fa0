namespace BridgeApp.BLE.IR
{
    /// <summary>
    /// Hand-held installer remote: the classic detector settings in programming mode plus the
    /// second channel's follow-up time. Picked in ChooserDialog.
    /// </summary>
    public class MobilRciM : RemoteBase
    {
        public MobilRciM() : base(BLEConstants.TALMETO_PROTOCOL_IDENTIFIER, 1, 0)
        {
        }

        public static bool IsSupported(string productNr)
        {
            return false;
        }

        private protected override void AddControls()
        {
            AddClassic();
            AddFollowUpC2();
        }
    }
}
