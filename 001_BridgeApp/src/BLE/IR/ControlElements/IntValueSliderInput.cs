/*
 * A slider input that can hold one descriptor for each selector entry. CommandDescriptor returns
 * the descriptor at the selector's active index, or at index 0 when there is no selector.
 * SetActive records in _selected which indices have been chosen. GetSelected turns each recorded
 * index into a pair: the selector's descriptor at that index and the slider descriptor at the same
 * index, so both lists must line up by index.
 */
using System;
using System.Collections.Generic;
using BridgeApp.Utils;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;

namespace BridgeApp.BLE.IR.ControlElements
{
    class IntValueSliderInput : IInputType
    {

        [JsonProperty]
        private List<CommandDescriptor> _commandDescriptors;

        [JsonProperty]
        private Selector _selectors;

        [JsonProperty]
        private Mode _mode;

        [JsonProperty]
        private List<int> _activeDescriptor;// Active commands

        [JsonProperty]
        private string _commandName;

        [JsonProperty]
        private HashSet<int> _selected;

        public bool Save { get; set; } = true;

        /// <summary>
        /// Excluded from serialization, so it does not survive a JSON round trip.
        /// </summary>
        [JsonIgnore]
        public BridgeApp.Model.ValueConversion<int> _conversion;


        /// <summary>
        /// Starts with an empty selection, while the JSON constructor restores the stored set
        /// instead.
        /// </summary>
        public IntValueSliderInput(string name, List<CommandDescriptor> descriptors, Selector selectors, Mode mode, BridgeApp.Model.ValueConversion<int> conversion = null)
        {
            _commandName = name;
            _commandDescriptors = descriptors;
            _selectors = selectors;
            _mode = mode;
            _conversion = conversion;
            _selected = new HashSet<int>();
        }

        [JsonConstructor]
        public IntValueSliderInput(string name, List<CommandDescriptor> descriptors, Selector selectors, Mode mode, HashSet<int> selected, BridgeApp.Model.ValueConversion<int> conversion = null)
        {
            _commandName = name;
            _commandDescriptors = descriptors;
            _selectors = selectors;
            _mode = mode;
            _conversion = conversion;
            _selected = selected;
        }

        [JsonIgnore]
        public Mode Mode { get { return _mode; } }

        public CommandDescriptor CommandDescriptor()
        {
            // With no selector, the first descriptor is used.
            return _commandDescriptors[_selectors?.GetActiveCommandDescriptorIndex() ?? 0];
        }

        public Selector Selector()
        {
            return _selectors;
        }

        public void SetActive(int? selector)
        {
            // With a null argument the lifted comparison is false, so a null argument, a missing
            // selector or an index not below the entry count all fall through to recording index
            // 0. For a valid index whose selector entry is solo, earlier indices are dropped first
            // so that only this one remains. Otherwise indices accumulate, and re-adding an index
            // changes nothing because _selected is a set.
            if (_selectors != null && _selectors.CommandDescriptors.Count > selector && selector != null)
            {
                if (_selectors.CommandDescriptors[(int)selector].isSolo)
                {
                    _selected.Clear();
                }
                _selected.Add((int)selector);
            }
            else
            {
                _selected.Add(0);
            }
        }

        public List<Tuple<CommandDescriptor, CommandDescriptor>> GetSelected()
        {


            List<Tuple<CommandDescriptor, CommandDescriptor>> ret = new List<Tuple<CommandDescriptor, CommandDescriptor>>();

            foreach (var option in _selected)
            {
                CommandDescriptor select = null;
                // With no selector the null-conditional makes the whole test null, so the selector
                // half of the pair stays null.
                if (_selectors?.CommandDescriptors[option] != null)
                    select = _selectors.CommandDescriptors[option];
                ret.Add(new Tuple<CommandDescriptor, CommandDescriptor>(select, _commandDescriptors[option]));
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
