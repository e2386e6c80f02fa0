using System.Collections.Generic;
using SQLite;

namespace BridgeApp.Model
{
    public class Floor : BaseModel
    {
        public long projectId { get; set; }

        [Ignore]
        public List<Room> rooms { get; set; }
    }
}
