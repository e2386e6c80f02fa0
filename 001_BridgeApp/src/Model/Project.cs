using System.Collections.Generic;
using SQLite;

namespace BridgeApp.Model
{
    public class Project : BaseModel
    {
        public string description { get; set; }

        [Ignore]
        public List<Floor> floors { get; set; }
    }
}
