namespace BridgeApp.BLE.IR
{
    /// <summary>
    /// Hand-held user remote, sent without programming mode: key pad, set point and follow-up time.
    /// Picked in ChooserDialog.
    /// </summary>
    public class MobilRci : RemoteBase
    {
        public MobilRci() : base(BLEConstants.TALMETO_PROTOCOL_IDENTIFIER, 1, 0, false)
        {
        }

        public static bool IsSupported(string productNr)
        {
            return false;
        }

        private protected override void AddControls()
        {
            AddLux(null);
            AddFollowUp();
            AddUserKeys();
        }
    }
}
