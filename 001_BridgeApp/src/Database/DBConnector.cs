/*
 * Gives each model type its own SQLite database file, reached through one shared async connection
 * per type. GetInstance creates the connector on first use, and closes and replaces an existing
 * instance whose _type differs. The constructor opens the file and creates the table.
 */
using BridgeApp.Model;
using BridgeApp.Service;
using SQLite;
using System;
using Xamarin.Forms;

namespace BridgeApp.Database
{
    public class DBConnector<T> where T : BaseModel
    {
        public SQLiteAsyncConnection Connection;
        private static DBConnector<T> _instance;

        private IPathService _pathService;
        private Type _type;

        public static DBConnector<T> GetInstance()
        {
            if(_instance == null || !typeof(T).Equals(_instance._type))
            {
                _instance?.CloseDatabase();
                _instance = new DBConnector<T>();
            }
            
            return _instance;
        }

        private DBConnector ()
        {
            _type = typeof(T);

            // The platform supplies the storage path; the file name is the type's full name plus
            // "_DBImpl.db3", e.g. BridgeApp.Model.Item_DBImpl.db3.
            _pathService = DependencyService.Get<IPathService>();
            
            // Get an absolute path to the database file
            string databasePath = _pathService.GetStoragePath(typeof(T).FullName + "_DBImpl.db3");
            Connection = new SQLiteAsyncConnection (databasePath);

            CreateDatabase();
        }

        void CreateDatabase() {
            // Create the tables if they don't exist
            Connection.CreateTableAsync (typeof(T), CreateFlags.AutoIncPK).Wait();
        }

        async void CloseDatabase()
        {
            if (Connection != null)
            {
                await Connection.CloseAsync();
            }
        }
    }
}
