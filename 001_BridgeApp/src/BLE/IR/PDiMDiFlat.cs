using BridgeApp.Resources.Values.Remotes;

namespace BridgeApp.BLE.IR
{
    /// <summary>
    /// Flat-mounted PDiMDi: adds the motion sensor sensitivity. Picked in ChooserDialog.
    /// </summary>
    public class PDiMDiFlat : RemoteBase
    {
        public PDiMDiFlat() : base(BLEConstants.TALMETO_PROTOCOL_IDENTIFIER, 1, 0)
        {
        }

        public static bool IsSupported(string productNr)
        {
            return false;
        }

        private protected override void AddControls()
        {
            AddClassic();
            Dropdown("PIR_SENSITIVITY", Mode.Advanced, CommandIdentifier.SENSIBILITY, RemoteStrings.PIR_25, RemoteStrings.PIR_50, RemoteStrings.PIR_75, RemoteStrings.PIR_MAX);
        }
    }
}
