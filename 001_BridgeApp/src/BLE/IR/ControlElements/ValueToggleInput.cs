/*
 * A value toggle input that keeps no state of its own. The current value lives in range.def of the
 * descriptor for the selector's active index, or of the first descriptor when there is no selector
 * or the index is past the list. ActiveValue reads and writes that field through
 * CommandDescriptor. GetSelected returns every descriptor, each paired with the selector's
 * descriptor at the same index.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BridgeApp.BLE.IR.ControlElements
{
    class ValueToggleInput : IInputType
    {
        [JsonProperty]
        private List<CommandDescriptor> _commandDescriptors;

        [JsonProperty]
        private Selector _selectors;

        [JsonProperty]
        private Mode _mode;

        [JsonProperty]
        private string _commandName;

        public bool Save { get; set; } = true;

        


        public ValueToggleInput(string name, List<CommandDescriptor> descriptors, Selector selector, Mode mode)
        {
            _commandName = name;
            _commandDescriptors = descriptors;
            _selectors = selector;
            _mode = mode;
        }

        [JsonIgnore]
        public int ActiveValue
        {
            get
            { 
                // Setting the value changes the descriptor itself, so the value belongs to that
                // descriptor object and differs as the active selector index changes.
                return CommandDescriptor().range.def;
            }
            set 
            {
                CommandDescriptor().range.def = value;
            }
        }


        [JsonIgnore]
        public Mode Mode { get { return _mode; } }

        public Selector Selector()
        {
            return _selectors;
        }

        public CommandDescriptor CommandDescriptor()
        {
            var index = 0;
            if (_selectors != null && _selectors.GetActiveCommandDescriptorIndex() < _commandDescriptors.Count)
            {
                index = _selectors.GetActiveCommandDescriptorIndex();
            }
            return _commandDescriptors[index];

        }

        public List<Tuple<CommandDescriptor, CommandDescriptor>> GetSelected()
        {


            List<Tuple<CommandDescriptor, CommandDescriptor>> ret = new List<Tuple<CommandDescriptor, CommandDescriptor>>();

            // Every descriptor is reported here, not only those whose values were set. With no
            // selector, the selector half of each pair is null.
            for (var i = 0; i < _commandDescriptors.Count; i++ )
            {
                CommandDescriptor select = null;
                if (_selectors?.CommandDescriptors[i] != null)
                    select = _selectors.CommandDescriptors[i];
                ret.Add(new Tuple<CommandDescriptor, CommandDescriptor>(select, _commandDescriptors[i]));
            }


            return ret;

        }

        [JsonIgnore]
        public List<CommandDescriptor> Options
        {
            get
            {
                return _commandDescriptors;
            }
        }

        [JsonIgnore]
        public string commandName
        {
            get
            {
                return _commandName;
            }
        }

        public bool NewGroup { get; set; }
        public bool HasControlChannels { get; set; }
        public bool NotDuringProgramming { get; set; }

    }
}
