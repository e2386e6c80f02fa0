using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BridgeApp.BLE.IR.ControlElements
{
    /// <summary>
    /// A slider over a list of commands (for example lux levels or follow-up times), with an
    /// optional extra command (Toggle) chosen with index -1. The chosen index is kept per selector
    /// entry.
    /// </summary>
    class CommandSliderInput : IInputType
    {
        [JsonProperty]
        private List<CommandDescriptor> _commandDescriptors;

        [JsonProperty]
        private CommandDescriptor _toggle;

        [JsonProperty]
        private Selector _selectors;

        [JsonProperty]
        private Mode _mode;

        [JsonProperty]
        private Dictionary<int, int> _actives;// Active command index per selector entry

        [JsonProperty]
        private string _commandName;

        public bool Save { get; set; } = true;

        public CommandSliderInput(string name, List<CommandDescriptor> options, Selector selector, Mode mode, CommandDescriptor toggle = null)
            : this(name, options, selector, mode, toggle, new Dictionary<int, int>())
        {
        }

        [JsonConstructor]
        public CommandSliderInput(string name, List<CommandDescriptor> options, Selector selector, Mode mode, CommandDescriptor toggle, Dictionary<int, int> actives)
        {
            _commandName = name;
            _commandDescriptors = options;
            _selectors = selector;
            _mode = mode;
            _toggle = toggle;
            _actives = actives;
        }

        /// <summary>
        /// Index into Options for the active selector entry; -1 chooses Toggle.
        /// </summary>
        [JsonIgnore]
        public int ActiveDescriptor
        {
            get
            {
                int active;
                return _actives.TryGetValue(_selectors?.GetActiveCommandDescriptorIndex() ?? 0, out active) ? active : 0;
            }
            set
            {
                if (_selectors?.GetActiveCommandDescriptor().isSolo ?? false)
                {
                    _actives.Clear();
                }
                _actives[_selectors?.GetActiveCommandDescriptorIndex() ?? 0] = value;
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
            return Command(ActiveDescriptor);
        }

        private CommandDescriptor Command(int index)
        {
            if (index == -1)
            {
                return _toggle;
            }
            return _commandDescriptors[index];
        }

        public List<Tuple<CommandDescriptor, CommandDescriptor>> GetSelected()
        {
            var ret = new List<Tuple<CommandDescriptor, CommandDescriptor>>();

            foreach (var option in _actives)
            {
                CommandDescriptor select = null;
                if (_selectors?.CommandDescriptors[option.Key] != null)
                    select = _selectors.CommandDescriptors[option.Key];

                ret.Add(new Tuple<CommandDescriptor, CommandDescriptor>(select, Command(option.Value)));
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
        public CommandDescriptor Toggle
        {
            get
            {
                return _toggle;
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
