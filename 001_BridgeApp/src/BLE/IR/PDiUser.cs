namespace BridgeApp.BLE.IR
{
    /// <summary>
    /// The user's functions of a single-channel detector, sent without programming mode: key pad,
    /// set point and taking the present light as set point. Picked in ChooserDialog.
    /// </summary>
    public class PDiUser : RemoteBase
    {
        public PDiUser() : base(BLEConstants.TALMETO_PROTOCOL_IDENTIFIER, 1, 0, false)
        {
        }

        public static bool IsSupported(string productNr)
        {
            return false;
        }

        private protected override void AddControls()
        {
            AddLux(null);
            AddUserKeys();
            Trigger("SET_ACTUAL_LIGHT_VALUE_AS_SETTINGPOINT", Mode.User, CommandIdentifier.SAVE_INTENSITY_TO_SETPOINT);
        }
    }
}
