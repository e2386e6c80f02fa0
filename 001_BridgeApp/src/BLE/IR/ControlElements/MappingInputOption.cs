using Newtonsoft.Json;

namespace BridgeApp.BLE.IR.ControlElements
{
    /// <summary>
    /// One field of a MappingInput value: its value goes into bits lowIndex..highIndex.
    /// </summary>
    abstract class MappingInputOption
    {
        /// <summary>
        /// Shown as it is
        /// </summary>
        public string name;
        public int lowIndex;
        public int highIndex;

        protected MappingInputOption(string name, int lowIndex, int highIndex)
        {
            this.name = name;
            this.lowIndex = lowIndex;
            this.highIndex = highIndex;
        }

        [JsonIgnore]
        public abstract int value { get; }
    }

    class SliderMappingOption : MappingInputOption
    {
        public int min;
        public int max;
        public int def;

        [JsonConstructor]
        public SliderMappingOption(string name, int lowIndex, int highIndex, int min, int max, int def) : base(name, lowIndex, highIndex)
        {
            this.min = min;
            this.max = max;
            this.def = def;
        }

        [JsonIgnore]
        public override int value
        {
            get { return def; }
        }
    }

    class SelectionMappingOption : MappingInputOption
    {
        public SelectionOption[] options;
        public int activeOption;

        [JsonConstructor]
        public SelectionMappingOption(string name, int lowIndex, int highIndex, SelectionOption[] options, int activeOption = 0) : base(name, lowIndex, highIndex)
        {
            this.options = options;
            this.activeOption = activeOption;
        }

        [JsonIgnore]
        public override int value
        {
            get { return options[activeOption].value; }
        }
    }

    class SelectionOption
    {
        /// <summary>
        /// Shown as it is
        /// </summary>
        public string name;
        public int value;

        [JsonConstructor]
        public SelectionOption(string name, int value)
        {
            this.name = name;
            this.value = value;
        }
    }
}
