namespace BridgeApp.Model.RelationModel
{
    /// <summary>
    /// Binds a bridge to a device placement, found by relationHash
    /// </summary>
    public class BridgeDeviceRelation : BaseModel
    {
        public long deviceId { get; set; }

        public string bridgeUUID { get; set; }

        public long relationHash { get; set; }
    }
}
