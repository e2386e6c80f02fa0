/*
 * A dropdown input. For each selector index it holds a descriptor and a map of option values to
 * labels, and the value chosen for that index is kept in _actives. ActiveValue resolves the
 * current choice through several fallbacks and stores new ones. CommandDescriptor and GetSelected
 * write the chosen value into the descriptor's range.def before returning it, so the descriptor
 * objects themselves carry the selection to whatever sends them. _defaultIndexes supplies values
 * for indices where nothing was chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BridgeApp.Utils;
using Plugin.Connectivity;
using XLabs.Forms.Controls;
using Xamarin.Forms;
using Newtonsoft.Json;
using BridgeApp.Resources.Values.Remotes;

namespace BridgeApp.BLE.IR.ControlElements
{
    class ValueDropdownInput : IInputType
    {

        /// <summary>
        /// The default value for each selector index, used by ActiveValue only when _actives has no
        /// entry for either the active index or index 0.
        /// </summary>
        [JsonProperty]
        private List<int> _defaultIndexes;

        [JsonProperty]
        private string _commandName;

        [JsonProperty]
        private Mode _mode;

        [JsonProperty]
        Selector _selectors;

        [JsonProperty]
        private List<Tuple<CommandDescriptor, Dictionary<int, string>>> _commandDescriptors;

        [JsonProperty]
        private Dictionary<int, int> _actives;

        public ValueDropdownInput(string name, List<Tuple<CommandDescriptor, Dictionary<int, string>>> descriptors, Selector selectors, Mode mode, List<int> defaultIndexes)
        {
            _commandName = name;
            _selectors = selectors;
            _mode = mode;
            _commandDescriptors = descriptors;
            _defaultIndexes = defaultIndexes;
            _actives = new Dictionary<int, int>();
        }

        [JsonConstructor]
        public ValueDropdownInput(string name, List<Tuple<CommandDescriptor, Dictionary<int, string>>> descriptors, Selector selectors, Mode mode, List<int> defaultIndexes, Dictionary<int, int> active)
        {
            _commandName = name;
            _selectors = selectors;
            _mode = mode;
            _commandDescriptors = descriptors;
            _defaultIndexes = defaultIndexes;
            _actives = active;
        }

        [JsonIgnore]
        public int ActiveValue
        {
            get {
                // Lookup order: the active index's stored value, then index 0's stored value, then
                // the default for the active index (index 0's default when past the list end),
                // then 0. Example: with _actives {0: 5} and active index 2, the result is 5, not
                // _defaultIndexes[2].
                if (_selectors != null && _actives.ContainsKey(_selectors.GetActiveCommandDescriptorIndex()))
                {
                    return _actives[_selectors.GetActiveCommandDescriptorIndex()];
                }
                else
                {
                    if (_actives.ContainsKey(0))
                    {
                        return _actives[0];
                    }
                    else
                    {
                        if (_defaultIndexes != null)
                        {
                            if (_selectors != null)
                            {
                                var index = _selectors.GetActiveCommandDescriptorIndex();
                                if (index < _defaultIndexes.Count)
                                {
                                    return _defaultIndexes[index];
                                }
                                else
                                {
                                    return _defaultIndexes[0];
                                }
                            }
                            else
                            {
                                return _defaultIndexes[0];
                            }
                        }
                    }
                }
                return 0;
            }
            set
            {
                // A solo entry clears every stored choice first, so only this index keeps one.
                if (_selectors?.GetActiveCommandDescriptor().isSolo ?? false) {
                    _actives.Clear();
                }
                var index = _selectors?.GetActiveCommandDescriptorIndex() ?? 0;
                // Indices past the descriptor list are stored under 0, matching the fallback in
                // CommandDescriptor and Options.
                index = index >= _commandDescriptors.Count ? 0 : index;
                // Negative values are ignored, which leaves any earlier choice in place.
                if (value >= 0)
                {
                    _actives[index] = value;
                }
            }
        }

        public string commandName { 
            get {
                return _commandName;
            }
        }

        public Mode Mode { get { return _mode; } }

        public bool NewGroup { get; set; }
        public bool Save { get; set; } = true;
        public bool HasControlChannels { get ; set ; }
        public bool NotDuringProgramming { get; set; }

        public CommandDescriptor CommandDescriptor()
        {
            var index = 0;
            if (_selectors != null && _selectors.GetActiveCommandDescriptorIndex() < _commandDescriptors.Count)
            {
                index = _selectors.GetActiveCommandDescriptorIndex();
            }
            // ActiveValue uses the raw active index, so the clamped index's own entry wins
            // whenever it exists.
            var value = ActiveValue;
            if(_actives.ContainsKey(index))
            {
                value = _actives[index];
            }

            // This changes the shared descriptor, so anything holding it sees the new def
            // afterwards.
            _commandDescriptors[index].Item1.range.def = value;
            return _commandDescriptors[index].Item1;
        }

        public List<Tuple<CommandDescriptor, CommandDescriptor>> GetSelected()
        {
            var ret = new List<Tuple<CommandDescriptor, CommandDescriptor>>();

            foreach (var option in _actives)
            {
                // Each stored choice is written into its own descriptor before pairing, so the
                // pairs carry every chosen value and not only the active one.
                _commandDescriptors[option.Key].Item1.range.def = option.Value;
                ret.Add(new Tuple<CommandDescriptor, CommandDescriptor>( _selectors?.CommandDescriptors[option.Key], _commandDescriptors[option.Key].Item1));
            }

            return ret;

        }

        [JsonIgnore]
        public Dictionary<int, string> Options { 
            get {
                var index = _selectors?.GetActiveCommandDescriptorIndex() ?? 0;
                index = index >= _commandDescriptors.Count ? 0 : index;

                return _commandDescriptors[index].Item2;
            } 
        }

        /// <summary>
        /// Applies the same clamp as Options, but for any selector index: values at or past the
        /// list end read index 0's options.
        /// </summary>
        public Dictionary<int, string> OptionsForSelector(int selector)
        {
            var index = selector >= _commandDescriptors.Count ? 0 : selector;

            return _commandDescriptors[index].Item2;
        }

        public Selector Selector()
        {
            return _selectors;
        }
    }
}
