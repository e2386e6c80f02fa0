/*
 * Keeps an on/off flag for each position of a shared Selector, but with a single descriptor list
 * that every position uses. Index 0 is the command when a position is active and index 1 when it
 * is inactive, which is the reverse of SelectionInput's layout. IsActive reads and writes the flag
 * for the selector's current position, and a solo descriptor clears all other flags first.
 * GetSelected pairs each recorded position with the command that matches its flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace BridgeApp.BLE.IR.ControlElements
{
    internal class SelectorValueToggleInput : IInputType
    {
        [JsonProperty]
        private List<CommandDescriptor> _commandDescriptors;
        [JsonProperty]
        private Selector _selectors;
        [JsonProperty]
        private Mode _mode;
        [JsonProperty]
        private Dictionary<int, bool> _actives;
        [JsonProperty]
        private string _commandName;

        public bool Save { get; set; } = true;

        public SelectorValueToggleInput(string name, List<CommandDescriptor> descriptors, Selector selector, Mode mode)
        {
            _commandName = name;
            _commandDescriptors = descriptors;
            _selectors = selector;
            _mode = mode;
            _actives = new Dictionary<int, bool>();
        }

        /// <summary>
        /// Json.NET uses this constructor when deserialising, so saved flags are restored instead
        /// of starting empty.
        /// </summary>
        [JsonConstructor]
        public SelectorValueToggleInput(string name, List<CommandDescriptor> descriptors, Selector selector, Mode mode, Dictionary<int, bool> actives)
        {
            _commandName = name;
            _commandDescriptors = descriptors;
            _selectors = selector;
            _mode = mode;
            _actives = actives;
        }

        [JsonIgnore]
        public bool IsActive
        {
            get
            {
                // Without a selector this falls back to position 0. A position that has never been
                // set reads as false.
                if (_actives.ContainsKey(_selectors?.GetActiveCommandDescriptorIndex() ?? 0))
                {
                    return _actives[_selectors?.GetActiveCommandDescriptorIndex() ?? 0];
                }
                else
                {
                    return false;
                }
            }
            set
            {
                // If the active descriptor is solo, all flags are wiped first, so only this
                // position keeps a value.
                if (_selectors?.GetActiveCommandDescriptor().isSolo ?? false)
                {
                    _actives.Clear();
                }
                _actives[_selectors?.GetActiveCommandDescriptorIndex() ?? 0] = value;
            }
        }

        [JsonIgnore]
        public Mode Mode
        {
            get { return _mode; }
        }

        public Selector Selector()
        {
            return _selectors;
        }

        public CommandDescriptor CommandDescriptor()
        {
            int activeIndex = 0;

            if (_selectors != null && _selectors.GetActiveCommandDescriptorIndex() < _commandDescriptors.Count)
            {
                activeIndex = _selectors.GetActiveCommandDescriptorIndex();
            }

            // The choice depends only on the flag of the current position. Every position maps to
            // the same two commands.
            if (IsActive)
            {
                return _commandDescriptors[0];
            }
            else
            {
                return _commandDescriptors[1];
            }
        }

        public List<Tuple<CommandDescriptor, CommandDescriptor>> GetSelected()
        {
            List<Tuple<CommandDescriptor, CommandDescriptor>> selected = new List<Tuple<CommandDescriptor, CommandDescriptor>>();

            foreach (KeyValuePair<int, bool> entry in _actives)
            {
                CommandDescriptor selectedCommand = null;

                if (_selectors?.CommandDescriptors[entry.Key] != null)
                {
                    selectedCommand = _selectors.CommandDescriptors[entry.Key];
                }

                // For example, _actives {0: false, 1: true} gives (selector descriptor 0, entry 1)
                // and (selector descriptor 1, entry 0).
                selected.Add(new Tuple<CommandDescriptor, CommandDescriptor>(selectedCommand, _commandDescriptors[entry.Value ? 0 : 1]));
            }

            return selected;
        }

        [JsonIgnore]
        public List<CommandDescriptor> Options
        {
            get { return _commandDescriptors; }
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
