using System;
using System.IO;
using BridgeApp.Service;

[assembly: Xamarin.Forms.Dependency(typeof(BridgeApp.Droid.Service.StoreFile))]

namespace BridgeApp.Droid.Service {
	class StoreFile : IStoreFile {
		private string documents = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
		private const string exports = "/OBDAVO-Control_Exports";
		private static int REQUEST_EXTERNAL_STORAGE = 1;
		private static String[] PERMISSIONS_STORAGE = {
			"android.permission.READ_EXTERNAL_STORAGE",
			"android.permission.WRITE_EXTERNAL_STORAGE"
		};

		public bool storeStreamInDocuments(string filename, MemoryStream stream) {
			var fullPath = documents + exports;

			if (!Directory.Exists(fullPath))
				Directory.CreateDirectory(fullPath);

			string path = fullPath + "/" + filename;
			if (File.Exists(path))
				File.Delete(path);

			File.WriteAllBytes(path, stream.ToArray());

			return true;
		}

		public bool storeStringInDocuments(string filename, string content) {
			var fullpath = documents + exports;

			if (!Directory.Exists(fullpath))
				Directory.CreateDirectory(fullpath);

			string path = fullpath + "/" + filename;
			if (File.Exists(path))
				File.Delete(path);

			File.WriteAllText(path, content);

			return true;
		}

		public string getPDFDocumentsPath() {
			return documents + exports;
		}

		public bool checkIfFileExists(string filename) {
			return File.Exists(documents + exports + "/" + filename);
		}
	}
}
