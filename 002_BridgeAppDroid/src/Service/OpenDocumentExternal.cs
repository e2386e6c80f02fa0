using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Support.V4.Content;
using BridgeApp.Service;

[assembly: Xamarin.Forms.Dependency(typeof(BridgeApp.Droid.Service.OpenDocumentExternal))]

namespace BridgeApp.Droid.Service {
	class OpenDocumentExternal : IOpenDocumentExternal {
		private string documents = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
		const string exports = "/OBDAVO-Control_Exports/";
		public void OpenPdfFileByName(string filename) {
			try {
				var documentFile = new Java.IO.File(documents + exports + filename);

				var mimeType = "application/pdf";
				Android.Net.Uri documentUri;
				var intent = new Intent(Intent.ActionView);
				intent.SetFlags(ActivityFlags.NewDocument | ActivityFlags.NewTask);
				if ((int)Build.VERSION.SdkInt < 24) {
					documentUri = Android.Net.Uri.FromFile(documentFile);
				} else {
					documentUri = FileProvider.GetUriForFile(
						Android.App.Application.Context, Android.App.Application.Context.PackageName + ".fileprovider", documentFile);
					intent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
				}
				intent.SetDataAndType(documentUri, mimeType);

				Android.App.Application.Context.StartActivity(intent);
			} catch (Exception e) {
				Console.WriteLine(e.Message);
				throw e;
			}
		}
	}
}
