using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace BridgeApp.BLE.IR.ControlElements
{
    /// <summary>
    /// Sets the device clock: one value command per date part, in the order year, month, day,
    /// hour, minute, second.
    /// </summary>
    class CalendarInput : IInputType
    {
        [JsonProperty]
        private List<CommandDescriptor> _commandDescriptors;

        [JsonProperty]
        private Mode _mode;

        [JsonProperty]
        private string _commandName;

        [JsonProperty]
        private DateTime _dateTime;

        public bool Save { get; set; } = true;

        public CalendarInput(string name, List<CommandDescriptor> partDescriptors, Mode mode) : this(name, partDescriptors, mode, DateTime.Now)
        {
        }

        [JsonConstructor]
        public CalendarInput(string name, List<CommandDescriptor> partDescriptors, Mode mode, DateTime dateTime)
        {
            _commandName = name;
            _commandDescriptors = partDescriptors;
            _mode = mode;
            _dateTime = dateTime;
        }

        [JsonIgnore]
        public DateTime DateTime
        {
            get { return _dateTime; }
            set { _dateTime = value; }
        }

        /// <summary>
        /// The part commands: year, month, day, hour, minute, second.
        /// </summary>
        [JsonIgnore]
        public List<CommandDescriptor> Options
        {
            get { return _commandDescriptors; }
        }

        [JsonIgnore]
        public Mode Mode { get { return _mode; } }

        [JsonIgnore]
        public string commandName
        {
            get { return _commandName; }
        }

        public bool NewGroup { get; set; }
        public bool HasControlChannels { get; set; }
        public bool NotDuringProgramming { get; set; }

        public Selector Selector()
        {
            return null;
        }

        public CommandDescriptor CommandDescriptor()
        {
            return _commandDescriptors[0];
        }

        public List<Tuple<CommandDescriptor, CommandDescriptor>> GetSelected()
        {
            return _commandDescriptors.Select(d => new Tuple<CommandDescriptor, CommandDescriptor>(null, d)).ToList();
        }
    }
}
