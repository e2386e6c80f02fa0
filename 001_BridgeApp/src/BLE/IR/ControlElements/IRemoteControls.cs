/*
 * Describes a remote: its input elements keyed by name, the commands or byte values that enable
 * and disable programming, a protocol identifier, and delays that the scene steps pass to
 * Task.Delay as milliseconds.
 */
using System.Collections.Generic;

namespace BridgeApp.BLE.IR.ControlElements
{
    public interface IRemoteControls
    {
        /// <summary>
        /// Gets a list of input elements of the remote
        /// </summary>
        Dictionary<string, IInputType> GetControlElements();

        bool ProgrammingRequired { get; }

        CommandDescriptor ProgrammingCommandEnable { get; }

        CommandDescriptor ProgrammingCommandDisable { get; }

        bool ProgrammingValueCommand { get; }

        byte[] ProgrammingCommandEnableValue { get; }
        byte[] ProgrammingCommandDisableValue { get; }

        int DelayUnlock { get; }
        int DelayLock { get; }

        int DelayCommandFinishLong { get; }
        int DelayCommandFinishShort { get; }

        byte ProtocolIdentifier { get; }
    }
}
