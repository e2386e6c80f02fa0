// Stand-in for Mono.Android: the Android and Java types the head (002_BridgeAppDroid) calls, with
// the members it calls. The phone (stubs/Phone) plays the device: it sets Application.Context,
// starts the activity through the Perform… dispatchers (as Android's Instrumentation does) and
// shows what Toast.Shown and Context.ActivityStarted hand it.
using System;
using System.Collections.Generic;
using System.IO;

namespace Java.Lang
{
	public class Object
	{
		public Class Class => new Class(GetType());
	}

	public sealed class Class : Object
	{
		private readonly Type _type;

		internal Class(Type type)
		{
			_type = type;
		}

		/// <summary>The public method of that name (Java names start lower case); null when there is none.</summary>
		public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
		{
			foreach (var method in _type.GetMethods())
				if (string.Equals(method.Name, name, StringComparison.OrdinalIgnoreCase)
					&& method.GetParameters().Length == (parameterTypes?.Length ?? 0))
					return new Reflect.Method(method);
			return null;
		}
	}
}

namespace Java.Lang.Reflect
{
	public sealed class Method : Java.Lang.Object
	{
		private readonly System.Reflection.MethodInfo _method;

		internal Method(System.Reflection.MethodInfo method)
		{
			_method = method;
		}

		public Java.Lang.Object Invoke(Java.Lang.Object receiver, params Java.Lang.Object[] args)
		{
			return _method.Invoke(receiver, args) as Java.Lang.Object;
		}
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string pathname)
		{
			AbsolutePath = Path.GetFullPath(pathname);
		}

		public string AbsolutePath { get; }
	}
}

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool HardwareAccelerated { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
		public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
	}

	public enum Result
	{
		Canceled = 0,
		Ok = -1,
		FirstUser = 1
	}

	public class Application : Android.Content.Context
	{
		/// <summary>The application's context; Android sets it before any app code runs (here the phone).</summary>
		public static Android.Content.Context Context { get; set; }
	}

	public class Activity : Android.Content.Context
	{
		public Android.Views.IWindowManager WindowManager { get; } = new Android.Views.WindowManager();

		protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data)
		{
		}

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
		{
		}

		/// <summary>The back key: by default the activity finishes.</summary>
		public virtual void OnBackPressed()
		{
			Finish();
		}

		public void Finish()
		{
			Finished?.Invoke(this);
		}

		/// <summary>Raised when an activity finishes (the phone closes the app).</summary>
		public static event Action<Activity> Finished;

		// What Android's Instrumentation calls to drive the life cycle.
		public void PerformCreate(Android.OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);
		public void PerformStart() => OnStart();
		public void PerformPause() => OnPause();
	}
}

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string BluetoothService = "bluetooth";

		/// <summary>Raised for each activity the app starts (another app opening an address or a file).</summary>
		public static event Action<Intent> ActivityStarted;

		public ContentResolver ContentResolver { get; } = new ContentResolver();

		public string PackageName => "bridgeapp.droid";

		public Java.Lang.Object GetSystemService(string name)
		{
			return name == BluetoothService ? new Android.Bluetooth.BluetoothManager() : null;
		}

		public void StartActivity(Intent intent)
		{
			ActivityStarted?.Invoke(intent);
		}
	}

	public sealed class ContentResolver : Java.Lang.Object
	{
		/// <summary>Opens a file: or plain path address.</summary>
		public Stream OpenInputStream(Android.Net.Uri uri)
		{
			return System.IO.File.OpenRead(uri.Path);
		}
	}

	[Flags]
	public enum ActivityFlags
	{
		GrantReadUriPermission = 1,
		GrantWriteUriPermission = 2,
		NewDocument = 0x80000,
		NewTask = 0x10000000
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";

		public Intent(string action)
		{
		}

		public Android.Net.Uri Data { get; private set; }
		public string Type { get; private set; }

		public Intent SetFlags(ActivityFlags flags)
		{
			return this;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			return this;
		}

		public Intent SetDataAndType(Android.Net.Uri data, string type)
		{
			Data = data;
			Type = type;
			return this;
		}
	}
}

namespace Android.Content.PM
{
	public enum Permission
	{
		Denied = -1,
		Granted = 0
	}

	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		ScreenSize = 0x400
	}

	public enum ScreenOrientation
	{
		Portrait = 1
	}
}

namespace Android.OS
{
	public sealed class Bundle : Java.Lang.Object
	{
	}

	public static class Environment
	{
		/// <summary>The shared storage; as on Android, the EXTERNAL_STORAGE variable names it.</summary>
		public static Java.IO.File ExternalStorageDirectory =>
			new Java.IO.File(System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE") ?? "/sdcard");
	}

	public enum BuildVersionCodes
	{
		P = 28
	}

	public static class Build
	{
		public static class VERSION
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
		}
	}
}

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}

	public static class ResourceIdManager
	{
		/// <summary>Android renumbers library resource ids here; the head's ids are final.</summary>
		public static void UpdateIdValues()
		{
		}
	}
}

namespace Android.Util
{
	public enum DisplayMetricsDensity
	{
		Xxhigh = 480,
		Xxxhigh = 640
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public float Density;
		public DisplayMetricsDensity DensityDpi;
		public int WidthPixels;
		public int HeightPixels;
	}

	/// <summary>Logcat: the phone's log goes to stderr.</summary>
	public static class Log
	{
		public static int Debug(string tag, string msg) => Write("D", tag, msg);

		public static int Error(string tag, string msg) => Write("E", tag, msg);

		public static int Error(string tag, string format, params object[] args) => Write("E", tag, string.Format(format, args));

		private static int Write(string priority, string tag, string msg)
		{
			var line = priority + "/" + tag + ": " + msg;
			Console.Error.WriteLine(line);
			return line.Length;
		}
	}
}

namespace Android.Views
{
	public interface IWindowManager
	{
		Display DefaultDisplay { get; }
	}

	internal sealed class WindowManager : Java.Lang.Object, IWindowManager
	{
		public Display DefaultDisplay { get; } = new Display();
	}

	/// <summary>The phone's screen: 1080 x 1920 pixels at 480 dpi.</summary>
	public sealed class Display : Java.Lang.Object
	{
		public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
		{
			outMetrics.WidthPixels = 1080;
			outMetrics.HeightPixels = 1920;
			outMetrics.DensityDpi = Android.Util.DisplayMetricsDensity.Xxhigh;
			outMetrics.Density = 480 / 160f;
		}
	}
}

namespace Android.Widget
{
	public enum ToastLength
	{
		Short = 0,
		Long = 1
	}

	public sealed class Toast : Java.Lang.Object
	{
		/// <summary>Raised with the text of each toast shown (the phone prints it).</summary>
		public static event Action<string> Shown;

		private readonly string _text;

		private Toast(string text)
		{
			_text = text;
		}

		public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration)
		{
			return new Toast(text);
		}

		public void Show()
		{
			Shown?.Invoke(_text);
		}
	}
}

namespace Android.Net
{
	public sealed class Uri : Java.Lang.Object
	{
		private readonly string _text;

		private Uri(string text)
		{
			_text = text;
		}

		public static Uri Parse(string uriString) => new Uri(uriString);

		public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

		/// <summary>The path part, decoded (a plain path is its own path).</summary>
		public string Path
		{
			get
			{
				var uri = new System.Uri(_text, UriKind.RelativeOrAbsolute);
				return uri.IsAbsoluteUri ? uri.LocalPath : _text;
			}
		}

		public override string ToString() => _text;
	}
}

namespace Android.Support.V4.Content
{
	public static class FileProvider
	{
		/// <summary>A content: address for a file, its path kept under "root" (as a root-path entry maps it).</summary>
		public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
		{
			return Android.Net.Uri.Parse("content://" + authority + "/root" + file.AbsolutePath);
		}
	}
}
