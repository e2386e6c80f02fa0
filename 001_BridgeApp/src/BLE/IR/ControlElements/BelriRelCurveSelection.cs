/*
 * Holds a location-based curve selection and turns it into one integer command value. A nested
 * mapping of continent, state, city and curve mode to an int is supplied at construction, and the
 * four string properties choose a path through it. commandValue looks that path up and ORs in two
 * flag bits. GetSelected exposes the single fixed descriptor with no selector entry, and Selector
 * returns null because this input has no channel choice.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BridgeApp.BLE.IR.ControlElements
{
    class BelriRelCurveSelection: IInputType
    {
        [JsonProperty]
        private CommandDescriptor _commandDescriptor;

        [JsonProperty]
        private Mode _mode;

        [JsonProperty]
        private string _commandName;

        /// <summary>
        /// Static, so every instance shares one mapping, and each construction, including JSON
        /// deserialization, replaces it for all other instances.
        /// </summary>
        [JsonProperty]
        static Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, int>>>> _locationMapping;

        public string _continent { get; set; } = "";
        public string _state { get; set; } = "";
        public string _city { get; set; } = "";
        public string _curveMode { get; set; } = "";
        public bool Save { get; set; } = true;

        [JsonConstructor]
        public BelriRelCurveSelection(string name, CommandDescriptor descriptor, Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, int>>>> locationMapping, Mode mode)
        {
            _commandName = name;
            _commandDescriptor = descriptor;
            _mode = mode;
            _locationMapping = locationMapping;
        }

        [JsonIgnore]
        public Mode Mode { get { return _mode; } }

        public bool _brightnessOff { get; set; }
        public bool _cctOff { get; set; }
        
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

        public CommandDescriptor CommandDescriptor()
        {
            return _commandDescriptor;
        }

        public List<Tuple<CommandDescriptor, CommandDescriptor>> GetSelected()
        {
            // The selector half of the pair is null because there is no selector, and the
            // descriptor half is always the one passed to the constructor.
            return new List<Tuple<CommandDescriptor, CommandDescriptor>>() { new Tuple<CommandDescriptor, CommandDescriptor>(null, _commandDescriptor) };
        }

        public Selector Selector()
        {
            return null;
        }

        public Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, int>>>> getLocationMapping()
        {
            return _locationMapping;
        }

        [JsonIgnore]
        public int commandValue { 
            get {
                var result = 0;
                // Each level is checked before it is indexed, so a missing key at any level leaves
                // result at 0 instead of throwing. Only a complete continent, state, city and
                // curve-mode path supplies a base value.
                if(_locationMapping.ContainsKey(_continent) && _locationMapping[_continent].ContainsKey(_state) && _locationMapping[_continent][_state].ContainsKey(_city) && _locationMapping[_continent][_state][_city].ContainsKey(_curveMode))
                {
                    result = _locationMapping[_continent][_state][_city][_curveMode];
                }
                // The flags are ORed in even when the lookup failed. Example: a mapped value of 5
                // with _brightnessOff set gives 5 | 64 = 69; with both flags it gives 5 | 64 | 128
                // = 197; with no mapping hit and only _cctOff set it gives 128.
                if(_brightnessOff)
                {
                    result |= 64;
                }

                if (_cctOff)
                {
                    result |= 128;
                }
                return result;
            } 
        }
    }

    class LocationOption
    {
        public string name { get; set; }
        public string value { get; set; }
        public LocationOption(string name, string value)
        {
            this.name = name;
            this.value = value;
        }
    }
}
