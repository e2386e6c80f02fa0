using System.Collections.Generic;

namespace BridgeApp.Model
{
    /// <summary>
    /// Arguments handed from one page to the next, by key
    /// </summary>
    public class Bundle
    {
        public const string CALLBACK_KEY = "CALLBACK_KEY";

        private Dictionary<string, object> _values = new Dictionary<string, object>();

        public void Add<T>(string key, T value)
        {
            _values[key] = value;
        }

        public T Get<T>(string key)
        {
            return (T)_values[key];
        }

        public interface Callback<T>
        {
            void OnReturn(T item);
        }
    }
}
