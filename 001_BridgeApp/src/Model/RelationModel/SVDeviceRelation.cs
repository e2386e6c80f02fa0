namespace BridgeApp.Model.RelationModel
{
    /// <summary>
    /// Links a catalogue device to one of its ResultSV rows
    /// </summary>
    public class SVDeviceRelation : BaseModel
    {
        public long deviceId { get; set; }

        public long showValueId { get; set; }
    }
}
