namespace BridgeApp.BLE.IR
{
    /// <summary>
    /// Value range of a value command; def holds the current value
    /// </summary>
    public class Range
    {
        public int min;
        public int max;
        public int def;

        public Range(int min, int max, int def)
        {
            this.min = min;
            this.max = max;
            this.def = def;
        }
    }
}
