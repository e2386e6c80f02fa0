/*
 * Keeps, for each position of a shared Selector, a list of command descriptors and an on/off flag
 * in _actives. The list at index 0 is the plain command, and the list at index 1, if present, is
 * the active one. IsActive reads or writes the flag for whichever position the selector marks as
 * active. A solo descriptor wipes all other flags, so only one solo choice stays set.
 * CommandDescriptor resolves the current position to one descriptor. GetSelected reports every
 * recorded position as a pair of the selector's descriptor and the chosen command. Selector stores
 * an ordered list of descriptors plus the index of the active one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace BridgeApp.BLE.IR.ControlElements
{
    internal class SelectionInput : IInputType
    {
        [JsonProperty]
        private string _commandName;
        [JsonProperty]
        private List<List<CommandDescriptor>> _commandDescriptors;
        [JsonProperty]
        private Selector _selectors;
        [JsonProperty]
        private Mode _mode;
        /// <summary>
        /// Keyed by selector position. A missing key counts as inactive.
        /// </summary>
        [JsonProperty]
        private Dictionary<int, bool> _actives;

        public bool Save { get; set; } = true;

        public SelectionInput(string name, List<List<CommandDescriptor>> descriptors, Selector selector, Mode mode)
        {
            _commandName = name;
            _commandDescriptors = descriptors;
            _selectors = selector;
            _mode = mode;
            _actives = new Dictionary<int, bool>();
        }

        /// <summary>
        /// Json.NET uses this constructor when deserialising, which keeps the stored flags instead
        /// of starting with an empty dictionary.
        /// </summary>
        [JsonConstructor]
        public SelectionInput(string name, List<List<CommandDescriptor>> descriptors, Selector selector, Mode mode, Dictionary<int, bool> actives)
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
                bool active;
                // Without a selector, position 0 is used. A missing entry returns false.
                return _actives.TryGetValue(_selectors?.GetActiveCommandDescriptorIndex() ?? 0, out active) && active;
            }
            set {
                // If the active descriptor is solo, every earlier flag is cleared before this one
                // is written. Choosing a solo position therefore discards all other selections.
                if (_selectors?.GetActiveCommandDescriptor().isSolo ?? false )
                {
                    _actives.Clear();
                }
                _actives[_selectors?.GetActiveCommandDescriptorIndex() ?? 0] = value; }
        }

        [JsonIgnore]
        public Mode Mode
        {
            get { return _mode; }
        }

        [JsonIgnore]
        public string commandName
        {
            get
            {
                return _commandName;
            }
        }

        public CommandDescriptor CommandDescriptor()
        {
            int activeIndex = 0;

            // An index past the end of _commandDescriptors falls back to list 0. For example,
            // selector index 3 with only 2 lists uses list 0, while IsActive still checks the flag
            // for key 3.
            if (_selectors!=null && _selectors.GetActiveCommandDescriptorIndex() < _commandDescriptors.Count)
            {
                activeIndex = _selectors.GetActiveCommandDescriptorIndex();
            }

            if (IsActive)
            {
                // A list with one entry returns that same descriptor whether the position is on or
                // off.
                if (_commandDescriptors[activeIndex].Count <= 1)
                {
                    return _commandDescriptors[activeIndex][0];
                }
                else
                {
                    return _commandDescriptors[activeIndex][1];
                }
            }
            else
            {
                return _commandDescriptors[activeIndex][0];
            }
        }

        [JsonIgnore]
        public List<List<CommandDescriptor>> Options
        {
            get { return _commandDescriptors; }
        }

        public bool NewGroup { get; set; }
        public bool HasControlChannels { get; set; }
        public bool NotDuringProgramming { get; set; }

        public Selector Selector()
        {
            return _selectors;
        }

        /// <summary>
        /// Entries appear in dictionary order. Both true and false flags give a pair, so a position
        /// that was switched off is reported with its index-0 command.
        /// </summary>
        public List<Tuple<CommandDescriptor, CommandDescriptor>> GetSelected()
        {
            List<Tuple<CommandDescriptor, CommandDescriptor>> selected = new List<Tuple<CommandDescriptor, CommandDescriptor>>();

            foreach (KeyValuePair<int, bool> entry in _actives)
            {
                CommandDescriptor selectedCommand = null;

                // Without a selector, the null-conditional gives null, so the first item of the
                // pair stays null.
                if (_selectors?.CommandDescriptors[entry.Key] != null)
                {
                    selectedCommand = _selectors.CommandDescriptors[entry.Key];
                }

                if (entry.Value)
                {
                    // If _actives is {2: true} and _commandDescriptors[2] is [off, on], the pair
                    // is (selector descriptor 2, on).
                    selected.Add(new Tuple<CommandDescriptor, CommandDescriptor>(selectedCommand, _commandDescriptors[entry.Key][_commandDescriptors[entry.Key].Count > 1 ? 1 : 0]));
                }
                else
                {
                    selected.Add(new Tuple<CommandDescriptor, CommandDescriptor>(selectedCommand, _commandDescriptors[entry.Key][0]));
                }
            }

            return selected;
        }
    }

    public class Selector
    {
        /// <summary>
        /// Index into _descriptors. Replacing the list resets it to 0.
        /// </summary>
        [JsonProperty]
        int _activeDescriptor;
        /// <summary>
        ///The name of the Selector
        /// </summary>
        [JsonProperty]
        public string SelectorName { get; set; }
        /// <summary>
        /// A list of CommandDescriptors which are assigned to the Selector
        /// </summary>
        [JsonProperty]
        List<CommandDescriptor> _descriptors;
        [JsonIgnore]
        public List<CommandDescriptor> CommandDescriptors
        {
            get { return _descriptors; }
            // Resetting the index here keeps it from pointing past the end of a shorter new list.
            set {
                _descriptors = value;
                _activeDescriptor = 0;
            }
        }

        /// <summary>
        /// Lets Json.NET create an empty selector and then fill in the marked members.
        /// </summary>
        public Selector() { }

        public Selector(string name, List<CommandDescriptor> commandDescriptor)
        {
            SelectorName = name;
            CommandDescriptors = commandDescriptor;
            _activeDescriptor = 0;
        }

        /// <summary>
        /// Returns the active CommandDescriptor
        /// </summary>
        /// <returns>the current active CommandDescriptor</returns>
        public CommandDescriptor GetActiveCommandDescriptor()
        {
            // The index is not checked here. It stays in range only because
            // SetActiveCommandDescriptor and the setter guard it.
            if (CommandDescriptors != null)
            {
                return CommandDescriptors[_activeDescriptor];
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Returns the active CommandDescriptor index
        /// </summary>
        /// <returns>the current active CommandDescriptor index</returns>
        public int GetActiveCommandDescriptorIndex()
        {
            return _activeDescriptor;
        }
        /// <summary>
        /// Sets the active CommandDescriptor
        /// </summary>
        /// <param name="index">The index of the CommandDescriptor list element which is to be set to active</param>
        /// <returns>Returns if operation was successfull or not</returns>
        public bool SetActiveCommandDescriptor(int index)
        {
            // Rejects negative and out-of-range indexes and leaves the active index as it was.
            // With 3 descriptors, index 3 returns false.
            if (index >= 0 && CommandDescriptors.Count > index)
            {
                _activeDescriptor = index;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts only descriptors that are not solo. For example, [A, B(solo), C] gives 2.
        /// </summary>
        public int GetUniqueSelectorCount()
        {
            int count = 0;
            foreach (CommandDescriptor descriptor in _descriptors)
            {
                if (!descriptor.isSolo)
                {
                    count++;
                }
            }
            return count;
        }
    }
}
