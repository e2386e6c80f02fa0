using SQLite;

namespace BridgeApp.Model
{
    /// <summary>
    /// Base of the tables DBConnector stores; id is filled in by InsertAsync
    /// </summary>
    public class BaseModel
    {
        public const long NOID = -1;

        [PrimaryKey, AutoIncrement]
        public long id { get; set; }

        public string name { get; set; }

        public override string ToString()
        {
            return name;
        }
    }
}
