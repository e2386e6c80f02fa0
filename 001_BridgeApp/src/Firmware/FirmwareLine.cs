namespace BridgeApp.Firmware
{
    /// <summary>
    /// One data record of an Intel HEX firmware file: its 4-byte address and its data
    /// </summary>
    public class FirmwareLine
    {
        public byte[] adress;
        public byte[] data;
    }
}
