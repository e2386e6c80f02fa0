using System;
using System.IO;
using BridgeApp.Service;

[assembly: Xamarin.Forms.Dependency(typeof(BridgeApp.Droid.Service.PathService))]

namespace BridgeApp.Droid.Service {
	public class PathService : IPathService {
    	public string GetStoragePath(string file) {
			return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), file);
		}
	}
}
