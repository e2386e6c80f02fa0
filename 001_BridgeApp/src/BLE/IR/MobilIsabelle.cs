namespace BridgeApp.BLE.IR
{
    /// <summary>
    /// Hand-held remote for a luminaire, sent without programming mode: key pad, light power and
    /// orientation light. Picked in ChooserDialog.
    /// </summary>
    public class MobilIsabelle : RemoteBase
    {
        public MobilIsabelle() : base(BLEConstants.TALMETO_PROTOCOL_IDENTIFIER, 1, 0, false)
        {
        }

        public static bool IsSupported(string productNr)
        {
            return false;
        }

        private protected override void AddControls()
        {
            AddUserKeys();
            IntSlider("LIGHT_POWER", Mode.User, null, new UnitConversion(1, "%"), 0, 100, 100, CommandIdentifier.CH1_LIGHT_INTENSITY);
            AddOrientationLight();
        }
    }
}
