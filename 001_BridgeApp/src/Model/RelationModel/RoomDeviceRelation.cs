namespace BridgeApp.Model.RelationModel
{
    /// <summary>
    /// One placement of a catalogue device (deviceId) in a room; definition is the placement's name
    /// </summary>
    public class RoomDeviceRelation : BaseModel
    {
        public long roomId { get; set; }

        public long deviceId { get; set; }

        public string definition { get; set; }
    }
}
