using System.IO;
using Android.App;
using Android.Net;
using BridgeApp.Service;

[assembly: Xamarin.Forms.Dependency(typeof(BridgeApp.Droid.Service.LoadFirmware))]

namespace BridgeApp.Droid.Service
{
	class LoadFirmware : ILoadFirmware
	{
		public Stream loadFirmware(string path)
		{
			Uri uri = Uri.Parse(path);
			return Application.Context.ContentResolver.OpenInputStream(uri);
		}
	}
}
