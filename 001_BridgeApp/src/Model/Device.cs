using System;
using System.Collections.Generic;
using BridgeApp.Model.RelationModel;
using SQLite;

namespace BridgeApp.Model
{
    /// <summary>
    /// A catalogue product. Inside a project, name holds the placement's name and deviceRelationID its
    /// RoomDeviceRelation id
    /// </summary>
    public class Device : BaseModel
    {
        public string definition { get; set; }

        [Ignore]
        public List<ResultSV> attributes { get; set; } = new List<ResultSV>();

        [Ignore]
        public Type remoteType { get; set; }

        [Ignore]
        public long? deviceRelationID { get; set; }

        [Ignore]
        public string assignedBridge { get; set; }

        [Ignore]
        public List<DeviceInputRelation> storedInputs { get; set; }

        [Ignore]
        public string deviceTitle
        {
            get { return attributes?.Find(a => a.type == "web_product_title")?.value; }
        }

        /// <summary>
        /// The product number, the attribute RemoteHelper reads as "artikelnummer"
        /// </summary>
        [Ignore]
        public string deviceOrderNumber
        {
            get { return attributes?.Find(a => a.identifier == "artikelnummer")?.value; }
        }

        public Device()
        {
        }

        public Device(Device other)
        {
            id = other.id;
            name = other.name;
            definition = other.definition;
            attributes = new List<ResultSV>(other.attributes);
            remoteType = other.remoteType;
            deviceRelationID = other.deviceRelationID;
            assignedBridge = other.assignedBridge;
            storedInputs = other.storedInputs;
        }
    }
}
