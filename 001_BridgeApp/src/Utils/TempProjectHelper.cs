/*
 * Builds a project's floor, room and device tree from the local database and attaches it to the
 * given project. Floors are read by project id, rooms by floor id, and devices through room-device
 * relations. Each level's list replaces the one already on its parent, and the same project
 * instance is returned.
 */
using BridgeApp.Database;
using BridgeApp.Model;
using System.Linq;
using BridgeApp.Resources;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BridgeApp.Resources.Values.Remotes;
using BridgeApp.Model.RelationModel;

namespace BridgeApp.Utils
{
    class TempProjectHelper
    {
        public static async Task<Project> FillProjectData(Project project)
        {
            // 1. Preparation
            var floors = new List<Floor>();
            var rooms = new List<Room>();
            var rdrs = new List<RoomDeviceRelation>();
            var devices = new List<Device>();

            var pId = project.id;
            // These counts act as guards: when a table is empty, its query is skipped and an empty
            // list is used instead.
            var floorCount = await DBConnector<Floor>.GetInstance().Connection.Table<Floor>().CountAsync();
            var rdrCount = await DBConnector<RoomDeviceRelation>.GetInstance().Connection.Table<RoomDeviceRelation>().CountAsync();
            var roomCount = await DBConnector<Room>.GetInstance().Connection.Table<Room>().CountAsync();
            var deviceCount = await DBConnector<Device>.GetInstance().Connection.Table<Device>().CountAsync();

            // 2. Deliver all deta
            floors = floorCount > 0 ? await DBConnector<Floor>.GetInstance().Connection.Table<Floor>().Where(i => i.projectId == pId)?.ToListAsync() : new List<Floor>();
            project.floors = floors;

            foreach (Floor floor in project.floors)
            {
                // Rooms are only queried for floors whose id is above NOID; other floors get an
                // empty list.
                rooms = (roomCount > 0 && floor.id > Model.BaseModel.NOID) ? await DBConnector<Room>.GetInstance().Connection.Table<Room>().Where(i => i.floorId == floor.id)?.ToListAsync() : new List<Room>();
                floor.rooms = rooms;
                foreach (Room room in floor.rooms)
                {
                    // The relation table is read in full for each room, and the next steps filter
                    // it in memory by room id.
                    rdrs = (rdrCount > 0 && room.id > Model.BaseModel.NOID) ? await DBConnector<RoomDeviceRelation>.GetInstance().Connection.Table<RoomDeviceRelation>().ToListAsync() : new List<RoomDeviceRelation>();
                    devices = new List<Device>();
                    rdrs = rdrs.Where(r => r.roomId == room.id).ToList();
                    foreach (RoomDeviceRelation rdr in rdrs)
                    {
                        Device device = await DBConnector<Device>.GetInstance().Connection.Table<Device>().Where(d => d.id == rdr.deviceId).FirstOrDefaultAsync();
                        // The device takes its name from the relation's definition, and
                        // deviceRelationID records which relation this entry came from.
                        device.name = rdr.definition;
                        device.deviceRelationID = rdr.id;
                        devices.Add(device);
                    }
                    room.devices = devices;
                }
            }
            return project;
        }
    }
}
