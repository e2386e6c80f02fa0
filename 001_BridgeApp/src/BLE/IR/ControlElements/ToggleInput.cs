/*
 * A toggle input that keeps an on/off state for each selector index in _actives and maps each
 * state to a descriptor. Each entry of _commandDescriptors is a list: its first descriptor is used
 * for the on state, its second, when present, for the off state, and a one-item list serves both.
 * IsActive reads and writes the state of the selector's active index, or index 0 without a
 * selector. CommandDescriptor and GetSelected turn the stored states into descriptors.
 */
using System;
using System.Collections.Generic;
using BridgeApp.Utils;
using Plugin.Connectivity;
using XLabs.Forms.Controls;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace BridgeApp.BLE.IR.ControlElements
{
    class ToggleInput : IInputType
    {
        [JsonProperty]
        List<List<CommandDescriptor>> _commandDescriptors;

        [JsonProperty]
        Selector _selectors;

        [JsonProperty]
        Mode _mode;

        [JsonProperty]
        private Dictionary<int, bool> _actives;// Active commands

        [JsonProperty]
        private string _commandName;

        public bool Save { get; set; } = true;
        /// <summary>
        /// Starts with no states stored, so IsActive reads false at every index; the JSON
        /// constructor restores stored states instead.
        /// </summary>
        public ToggleInput( string name, List<List<CommandDescriptor>> descriptors, Selector selector, Mode mode) : base()
        {
           _commandName = name;
           _commandDescriptors = descriptors;
           _selectors = selector;
           _mode = mode;
           _actives = new Dictionary<int, bool>();
        }

        [JsonConstructor]
        public ToggleInput(string name, List<List<CommandDescriptor>> descriptors, Selector selector, Mode mode, Dictionary<int, bool> actives) : base()
        {
            _commandName = name;
            _commandDescriptors = descriptors;
            _selectors = selector;
            _mode = mode;
            _actives = actives;
        }

        [JsonIgnore]
        public bool IsActive {
            get
            {
                // An index with no stored state reads as false.
                if (_actives.ContainsKey( _selectors?.GetActiveCommandDescriptorIndex() ?? 0) )
                { 
                    return _actives[_selectors?.GetActiveCommandDescriptorIndex() ?? 0];
                }
                return false;
            }
            set{
                // A solo selector entry wipes every other index's state before this one is stored,
                // so only it remains. Without a selector, index 0 is used.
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
            var index = 0;
            // An active index beyond the descriptor lists falls back to list 0, but IsActive below
            // still reads the state stored for the unclamped index.
            if (_selectors != null && _selectors.GetActiveCommandDescriptorIndex() < _commandDescriptors.Count)
            {
                index = _selectors.GetActiveCommandDescriptorIndex();
            }
            if (IsActive)
            {
                return _commandDescriptors[index][0];
            }
            else
            {
                // A single-descriptor list sends the same command whether the toggle is on or off.
                if (_commandDescriptors[index].Count <= 1)
                {
                    return _commandDescriptors[index][0];
                }
                return _commandDescriptors[index][1];
            }
        }

        public List<Tuple<CommandDescriptor,CommandDescriptor>> GetSelected()
        {
            var ret = new List<Tuple<CommandDescriptor, CommandDescriptor>>();

            foreach (var option in _actives)
            {
                CommandDescriptor select = null;
                if (_selectors?.CommandDescriptors [option.Key] != null)
                    select = _selectors.CommandDescriptors[option.Key];

                // Example: _actives {2: false} with list 2 holding [on, off] yields (selector
                // entry 2, off), and {2: true} yields (selector entry 2, on).
                if (option.Value)
                    ret.Add(new Tuple<CommandDescriptor, CommandDescriptor>(select, _commandDescriptors[option.Key][0]));
                else
                    ret.Add(new Tuple<CommandDescriptor, CommandDescriptor>(select, _commandDescriptors[option.Key][_commandDescriptors[option.Key].Count > 1 ? 1 : 0]));
            }

            return ret;

        }

        [JsonIgnore]
        public List<List<CommandDescriptor>> Options
        {
            get
            {
                return _commandDescriptors;
            }
        }

        [JsonIgnore]
        public string commandName {  
            get {
                return _commandName;
            }
        }

        public bool NewGroup { get; set; }
        public bool HasControlChannels { get; set; }
        public bool NotDuringProgramming { get; set; }
    }
}
