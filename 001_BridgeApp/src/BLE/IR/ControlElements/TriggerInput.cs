/*
 * A trigger input that toggles indices in _triggered each time TriggerCommand runs, one index per
 * selector entry, and maps each marked index to the descriptor at the same position.
 * TriggerCommand and CommandDescriptor both use the selector's active index when it lies within
 * _commandDescriptors, and index 0 otherwise, including when there is no selector. GetSelected
 * pairs each marked index with the selector's descriptor at that index.
 */
using System;
using System.Collections.Generic;
using BridgeApp.Utils;
using Plugin.Connectivity;
using XLabs.Forms.Controls;
using Xamarin.Forms;
using Newtonsoft.Json;
using Plugin.Connectivity.Abstractions;

namespace BridgeApp.BLE.IR.ControlElements
{
    class TriggerInput:IInputType
    {

        [JsonProperty]
        private HashSet<int> _triggered;

        [JsonProperty]
        private List<CommandDescriptor> _commandDescriptors;

        [JsonProperty]
        private Selector _selectors;

        [JsonProperty]
        private Mode _mode;

        [JsonProperty]
        private string _commandName;

        public bool Save { get ; set ; } = true;
        public string InfoText { get; set; } = "";

        /// <summary>
        /// Single-command form: it wraps the descriptor in a one-item list with no selector, so
        /// every trigger toggles index 0.
        /// </summary>
        public TriggerInput(string name, CommandDescriptor descriptor, Mode mode) : this(name, new List<CommandDescriptor>() { descriptor }, null, mode)
        {
        }

        public TriggerInput(string name, List<CommandDescriptor> descriptor, Selector selector, Mode mode): base()
        {
            _commandName = name;
            _commandDescriptors = descriptor;
            _selectors = selector;
            _mode = mode;
            _triggered = new HashSet<int>();
        }

        [JsonConstructor]
        public TriggerInput(string name, List<CommandDescriptor> descriptor, Selector selector, Mode mode, HashSet<int> triggered) : base()
        {
            _commandName = name;
            _commandDescriptors = descriptor;
            _selectors = selector;
            _mode = mode;
            _triggered = triggered;
        }

        [JsonIgnore]
        public Mode Mode { get { return _mode; } }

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

        public void TriggerCommand()
        {
            // For a solo entry the set is cleared first, so the toggle below always ends with that
            // index present. Triggering the same solo entry twice keeps it marked instead of
            // unmarking it.
            if (_selectors != null && _selectors.GetActiveCommandDescriptor().isSolo)
            {
                _triggered.Clear();
            }

            if (_selectors != null)
            {
                var index = _selectors.GetActiveCommandDescriptorIndex();
                if (index < _commandDescriptors.Count && index >= 0)
                {
                    // HashSet.Add returns false when the index is already present, so this flips
                    // membership: the first call marks it and the second unmarks it.
                    if (!_triggered.Add(index))
                    {
                        _triggered.Remove(index);
                    }
                }
                else
                {
                    // Out-of-range indices, negative ones included, toggle index 0 instead.
                    if (!_triggered.Add(0))
                    {
                        _triggered.Remove(0);
                    }
                }
            }
            else
            {
                if (!_triggered.Add(0))
                {
                    _triggered.Remove(0);
                }
            }
        }

        public List<Tuple<CommandDescriptor, CommandDescriptor>> GetSelected()
        {
            

            List < Tuple< CommandDescriptor, CommandDescriptor>> ret = new List< Tuple <CommandDescriptor, CommandDescriptor>>();

            foreach (var option in _triggered)
            {
                CommandDescriptor select = null;
                // With no selector the null-conditional yields null, so the selector half of each
                // pair is null.
                if (_selectors?.CommandDescriptors[option] != null)
                    select = _selectors.CommandDescriptors[option];
                ret.Add(new Tuple<CommandDescriptor, CommandDescriptor>(select, _commandDescriptors[option]));
            }
                

            return ret;
            
        }

        public CommandDescriptor CommandDescriptor()
        {

            if (_selectors != null)
            {
                var index = _selectors.GetActiveCommandDescriptorIndex();
               
                // Uses the same range rule as TriggerCommand, so the returned descriptor matches
                // the index that was toggled.
                if (index < _commandDescriptors.Count && index >= 0)
                {
                    return _commandDescriptors[index];
                }
                else
                {
                    return _commandDescriptors[0];
                }
            }
            else
            {
                return _commandDescriptors[0];
            }
        }

        public Selector Selector()
        {
            return _selectors;
        }
    }
}
