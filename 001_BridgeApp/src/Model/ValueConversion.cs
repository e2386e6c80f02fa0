namespace BridgeApp.Model
{
    /// <summary>
    /// Turns a raw command value into the text shown for it
    /// </summary>
    public abstract class ValueConversion<T>
    {
        public abstract string convertedValueToString(T value);
    }
}
