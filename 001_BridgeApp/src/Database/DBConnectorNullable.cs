/*
 * Does for NullableModel types what the BaseModel connector does: one database file and async
 * connection per type T. GetInstance builds the connector lazily and closes any held instance of a
 * different type before replacing it.
 */
using BridgeApp.Model;
using BridgeApp.Service;
using SQLite;
using System;
using Xamarin.Forms;

namespace BridgeApp.Database
{
    public class DBConnectorNullable<T> where T : NullableModel
    {
        public SQLiteAsyncConnection Connection;
        private static DBConnectorNullable<T> _instance;

        private IPathService _pathService;
        private Type _type;

        public static DBConnectorNullable<T> GetInstance()
        {
            if (_instance == null || !typeof(T).Equals(_instance._type))
            {
                _instance?.CloseDatabase();
                _instance = new DBConnectorNullable<T>();
            }

            return _instance;
        }

        private DBConnectorNullable()
        {
            _type = typeof(T);

            // The path comes from the platform service, and the file name is derived from T's full
            // name. Two calls with the same T therefore always reach the same file.
            _pathService = DependencyService.Get<IPathService>();

            // Get an absolute path to the database file
            string databasePath = _pathService.GetStoragePath(typeof(T).FullName + "_DBImpl.db3");
            Connection = new SQLiteAsyncConnection(databasePath);

            CreateDatabase();
        }



        void CreateDatabase()
        {
            // Create the tables if they don't exist
            Connection.CreateTableAsync(typeof(T), CreateFlags.AutoIncPK).Wait();
        }

        /// <summary>
        /// Runs as async void, so GetInstance carries on with the new instance while the old
        /// connection is still closing.
        /// </summary>
        async void CloseDatabase()
        {
            if (Connection != null)
            {
                await Connection.CloseAsync();
            }
        }
    }
}
