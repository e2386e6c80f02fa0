using SQLite;

namespace BridgeApp.Model
{
    /// <summary>
    /// Base of the tables DBConnectorNullable stores; a null id makes InsertOrReplaceAsync add a new row
    /// </summary>
    public class NullableModel
    {
        [PrimaryKey, AutoIncrement]
        public long? id { get; set; }
    }
}
