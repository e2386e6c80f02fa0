/*
 * Describes one remote input element: its command name, selector, command descriptor, selected
 * descriptor pairs, access Mode, and flags for grouping, saving, control channels and programming.
 */
using System;
using System.Collections.Generic;

namespace BridgeApp.BLE.IR.ControlElements
{
    public interface IInputType
    {
        string commandName { get; }

        Selector Selector();
        CommandDescriptor CommandDescriptor();
        List<Tuple<CommandDescriptor, CommandDescriptor>> GetSelected();

        Mode Mode { get; }
        bool NewGroup { get; set; }
        bool Save { get; set; }
        bool HasControlChannels { get; set; }
        bool NotDuringProgramming { get; set; }
    }
}
