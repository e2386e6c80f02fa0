namespace BridgeApp.BLE.IR
{
    public interface IRemoteIdentifier
    {
        /// <summary>
        /// Gets the Identifier infos of a device
        /// </summary>
        /// <returns>Returns a array of all Command Identifiers that are used in this device</returns>
        CommandIdentifier[] GetIdentifiers();

        /// <summary>
        /// Translate a given Identifier to a IR Command through the CommandList and the mapping
        /// </summary>
        /// <param name="command">CommandIdentifier</param>
        /// <returns>CommandDescriptor</returns>
        CommandDescriptor GetIRCode(CommandIdentifier command);
    }
}
