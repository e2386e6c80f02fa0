namespace BridgeApp.BLE.IR
{
    /// <summary>
    /// One command (an IR command of a remote, or a bridge command) with its display key and value range
    /// </summary>
    public class CommandDescriptor
    {
        public string description;
        public byte[] code;
        public Mode mode;
        public bool isSolo;
        public Range range;

        public CommandDescriptor(string description, byte[] code, Mode mode, bool isSolo)
        {
            this.description = description;
            this.code = code;
            this.mode = mode;
            this.isSolo = isSolo;
        }
    }
}
