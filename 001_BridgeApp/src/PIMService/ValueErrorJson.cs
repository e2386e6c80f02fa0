using Newtonsoft.Json;

namespace BridgeApp.PIMService
{
    /// <summary>
    /// A reply of the catalogue service made by the app itself: {"success": value, "error": error}
    /// </summary>
    public class ValueErrorJson<TValue, TError>
    {
        [JsonProperty("success")]
        public TValue value;

        [JsonProperty("error")]
        public TError error;

        public ValueErrorJson(TValue value, TError error)
        {
            this.value = value;
            this.error = error;
        }
    }
}
