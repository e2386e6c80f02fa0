using BridgeApp.Resources.Values.Remotes;

namespace BridgeApp.BLE.IR
{
    /// <summary>
    /// PDiMDi with a microphone: adds the acoustic sensitivity. Picked in ChooserDialog.
    /// </summary>
    public class PDiMDiMic : RemoteBase
    {
        public PDiMDiMic() : base(BLEConstants.TALMETO_PROTOCOL_IDENTIFIER, 1, 0)
        {
        }

        public static bool IsSupported(string productNr)
        {
            return false;
        }

        private protected override void AddControls()
        {
            AddClassic();
            Dropdown("ACOUSTIC_SENSITIVITY", Mode.Advanced, CommandIdentifier.SENSIBILITY, RemoteStrings.SENSITIVITY_0, RemoteStrings.SENSITIVITY_1, RemoteStrings.SENSITIVITY_2, RemoteStrings.SENSITIVITY_3);
        }
    }
}
