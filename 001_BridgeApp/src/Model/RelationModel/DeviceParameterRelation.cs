namespace BridgeApp.Model.RelationModel
{
    /// <summary>
    /// A stored parameter value of a placement; deviceId is the RoomDeviceRelation id
    /// </summary>
    public class DeviceParameterRelation : NullableModel
    {
        public long deviceId { get; set; }

        public byte[] parameterCode { get; set; }

        public string parameterDescription { get; set; }

        public int? value { get; set; }
    }
}
