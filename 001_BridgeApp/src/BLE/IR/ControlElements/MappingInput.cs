/*
 * Holds one command descriptor, a selector, a mode and an array of bit-field options, with the
 * private fields marked for Json.NET so the object can be saved and restored. Its main job is
 * commandValue, which packs the value of each option into the bit range that the option names and
 * returns the combined integer.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BridgeApp.BLE.IR.ControlElements
{
    internal class MappingInput : IInputType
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
        private MappingInputOption[] _options;
        public bool Save { get; set; } = true;

        public MappingInput(string name, CommandDescriptor descriptor, Selector selector, Mode mode, MappingInputOption[] options)
        {
            _commandName = name;
            _options = options;
            _commandDescriptor = descriptor;
            _selectors = selector;
            _mode = mode;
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

        /// <summary>
        /// A mapping input has no per-selector choice to report, so asking for one always throws.
        /// </summary>
        public List<Tuple<CommandDescriptor, CommandDescriptor>> GetSelected()
        {
            throw new NotSupportedException();
        }

        [JsonIgnore]
        public int commandValue
        {
            get
            {
                // Each option supplies lowIndex, highIndex and value. With an empty array the
                // result is 0, and with a null array the foreach throws a NullReferenceException.
                int finalValue = 0;
                foreach (MappingInputOption entry in _options)
                {
                    // The bit range includes both ends. For example, lowIndex 2 and highIndex 4
                    // give 3 bits.
                    int noOfBits = entry.highIndex - entry.lowIndex + 1;

                    // Builds a mask of noOfBits low ones. For 3 bits this is 0b111, which is 7.
                    int mask = 0;
                    for (int i = 0; i < noOfBits; i++)
                    {
                        mask = mask | (1 << i);
                    }

                    // Cuts value down to the field width and shifts it into place. Value 13 with
                    // the 3-bit mask gives 5, and 5 << 2 adds 20. Fields are joined by addition,
                    // which matches a bitwise OR only while their ranges don't overlap.
                    int value = entry.value & mask;
                    finalValue += value << entry.lowIndex;
                }

                return finalValue;
            }
        }

        [JsonIgnore]
        public Mode Mode
        {
            get
            {
                return _mode;
            }
        }

        [JsonIgnore]
        public MappingInputOption[] options
        {
            get { return _options; }
        }

        public bool NewGroup { get; set; }
        public bool HasControlChannels { get; set; }
        public bool NotDuringProgramming { get; set; }
    }
}
