using System.Collections.Generic;
using SQLite;

namespace BridgeApp.Model
{
    public class Room : BaseModel
    {
        public long floorId { get; set; }

        [Ignore]
        public List<Device> devices { get; set; }
    }
}
