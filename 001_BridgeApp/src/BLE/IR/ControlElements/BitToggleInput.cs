using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BridgeApp.BLE.IR.ControlElements
{
    /// <summary>
    /// One value command whose bits are switched separately. With a reset the options act as radio
    /// buttons and reset (value 0) clears them all.
    /// </summary>
    class BitToggleInput : IInputType
    {
        [JsonProperty]
        private CommandDescriptor _commandDescriptor;
        [JsonProperty]
        private string _commandName;
        [JsonProperty]
        private Selector _selectors;
        [JsonProperty]
        private Mode _mode;
        [JsonProperty]
        private BitToggleOption[] _options;
        [JsonProperty]
        private bool _hasReset;
        [JsonProperty]
        private string _resetString;
        public bool Save { get; set; } = true;

        [JsonConstructor]
        public BitToggleInput(string name, CommandDescriptor descriptor, Selector selector, Mode mode, BitToggleOption[] options, bool hasReset = false, string resetString = "")
        {
            _commandName = name;
            _commandDescriptor = descriptor;
            _selectors = selector;
            _mode = mode;
            _options = options;
            _hasReset = hasReset;
            _resetString = resetString;
        }

        [JsonIgnore]
        public string commandName
        {
            get { return _commandName; }
        }

        public CommandDescriptor CommandDescriptor()
        {
            return _commandDescriptor;
        }

        public Selector Selector()
        {
            return _selectors;
        }

        public List<Tuple<CommandDescriptor, CommandDescriptor>> GetSelected()
        {
            return new List<Tuple<CommandDescriptor, CommandDescriptor>>() { new Tuple<CommandDescriptor, CommandDescriptor>(_selectors?.GetActiveCommandDescriptor(), _commandDescriptor) };
        }

        /// <summary>
        /// Sum of 1 &lt;&lt; bitIndex over the options that are on.
        /// </summary>
        [JsonIgnore]
        public int commandValue
        {
            get
            {
                int value = 0;
                foreach (BitToggleOption option in _options)
                {
                    if (option.state)
                    {
                        value |= 1 << option.bitIndex;
                    }
                }
                return value;
            }
        }

        [JsonIgnore]
        public Mode Mode
        {
            get { return _mode; }
        }

        [JsonIgnore]
        public BitToggleOption[] options
        {
            get { return _options; }
        }

        [JsonIgnore]
        public bool hasReset
        {
            get { return _hasReset; }
        }

        [JsonIgnore]
        public string resetString
        {
            get { return _resetString; }
        }

        public bool NewGroup { get; set; }
        public bool HasControlChannels { get; set; }
        public bool NotDuringProgramming { get; set; }
    }

    class BitToggleOption
    {
        /// <summary>
        /// Shown as it is
        /// </summary>
        public string name;
        public int bitIndex;
        public bool state { get; set; }

        [JsonConstructor]
        public BitToggleOption(string name, int bitIndex, bool state = false)
        {
            this.name = name;
            this.bitIndex = bitIndex;
            this.state = state;
        }
    }
}
