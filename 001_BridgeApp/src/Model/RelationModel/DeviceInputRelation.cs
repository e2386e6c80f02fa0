using BridgeApp.BLE.IR.ControlElements;
using Newtonsoft.Json;
using SQLite;

namespace BridgeApp.Model.RelationModel
{
    /// <summary>
    /// A stored control element of a placement; deviceId is the RoomDeviceRelation id. The element is
    /// kept as JSON with type names, so it comes back as the same input kind
    /// </summary>
    public class DeviceInputRelation : NullableModel
    {
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        private IInputType _controlElement;

        public long deviceId { get; set; }

        [JsonIgnore]
        public string controlElementJson { get; set; }

        [Ignore]
        public IInputType controlElement
        {
            get
            {
                if (_controlElement == null && controlElementJson != null)
                {
                    _controlElement = JsonConvert.DeserializeObject<IInputType>(controlElementJson, _settings);
                }
                return _controlElement;
            }
            set
            {
                _controlElement = value;
                controlElementJson = JsonConvert.SerializeObject(value, typeof(IInputType), _settings);
            }
        }
    }
}
