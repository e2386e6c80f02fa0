// Stand-ins for the Android halves of the plugins MainActivity calls: Xamarin.Essentials.Platform,
// Plugin.Permissions' PermissionsImplementation, ZXing.Net.Mobile's Android platform and
// permissions handler, FFImageLoading's renderer, configuration and image service, and
// ScnViewGestures' renderer. Their shared halves are in stubs/Plugins and stubs/FFImageLoading.*.
// There are no native renderers to register here (the phone's text screen draws every view), and
// the permission stand-in answers every request at once, so no request is left for Android's
// permission results to complete.
using System;

namespace Xamarin.Essentials
{
	public static class Platform
	{
		/// <summary>Essentials keeps the activity for its Android work; that work is the phone's here.</summary>
		public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
		{
		}
	}
}

namespace Plugin.Permissions
{
	public sealed class PermissionsImplementation
	{
		public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

		public void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
		{
		}
	}
}

namespace ZXing.Net.Mobile.Android
{
	public static class PermissionsHandler
	{
		public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
		{
		}
	}
}

namespace ZXing.Net.Mobile.Forms.Android
{
	public static class Platform
	{
		public static void Init()
		{
		}
	}
}

namespace ScnViewGestures.Plugin.Forms.Droid.Renderers
{
	public static class ViewGesturesRenderer
	{
		public static void Init()
		{
		}
	}
}

namespace FFImageLoading.Forms.Droid
{
	public static class CachedImageRenderer
	{
		public static void Init()
		{
		}
	}
}

namespace FFImageLoading.Helpers
{
	public interface IMiniLogger
	{
		void Debug(string message);
		void Error(string errorMessage);
		void Error(string errorMessage, Exception ex);
	}
}

namespace FFImageLoading.Config
{
	public class Configuration
	{
		public bool VerboseLogging { get; set; }
		public bool VerbosePerformanceLogging { get; set; }
		public bool VerboseMemoryCacheLogging { get; set; }
		public bool VerboseLoadingCancelledLogging { get; set; }
		public Helpers.IMiniLogger Logger { get; set; }
	}
}

namespace FFImageLoading
{
	public sealed class ImageService
	{
		public static ImageService Instance { get; } = new ImageService();

		public void Initialize(Config.Configuration configuration)
		{
		}
	}
}
