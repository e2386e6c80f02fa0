// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init (platform services on the phone's one
// UI thread, the device info, the system resources and the properties store) and
// FormsApplicationActivity with LoadApplication, which shows the application in the PhoneWindow.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Looper = Android.OS.Looper;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
		{
			Device.SetIdiom(TargetIdiom.Phone);
			Device.PlatformServices = new PhonePlatformServices(Looper.MainLooper);
			Device.Info = new PhoneDeviceInfo();
			DependencyService.Register<ISystemResourcesProvider, PhoneResourcesProvider>();
			DependencyService.Register<IDeserializer, PhoneDeserializer>();
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class FormsApplicationActivity : global::Android.App.Activity
	{
		private Application _application;

		protected FormsApplicationActivity()
		{
		}

		protected void LoadApplication(Application application)
		{
			_application = application ?? throw new ArgumentNullException(nameof(application));
			Application.SetCurrentApplication(application);
			PhoneWindow.Current = new PhoneWindow(application);
		}

		protected override void OnCreate(global::Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		protected override void OnStart()
		{
			base.OnStart();
			_application?.SendStart();
		}

		protected override void OnPause()
		{
			_application?.SendSleep();
			base.OnPause();
		}

		protected override void OnActivityResult(int requestCode, global::Android.App.Result resultCode, global::Android.Content.Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
		}

		/// <summary>The open dialog takes the back key, then the pages; if none handles it the activity finishes.</summary>
		public override void OnBackPressed()
		{
			if (PhoneWindow.Current != null && PhoneWindow.Current.HandleBack())
				return;
			base.OnBackPressed();
		}
	}

	internal sealed class PhonePlatformServices : IPlatformServices
	{
		private static readonly HttpClient Http = new HttpClient();
		private readonly Looper _looper;
		private readonly HashSet<Timer> _timers = new HashSet<Timer>();

		public PhonePlatformServices(Looper looper)
		{
			_looper = looper;
		}

		public bool IsInvokeRequired => Thread.CurrentThread != _looper.Thread;

		public string RuntimePlatform => Device.Android;

		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) => _looper.Post(action);

		public Ticker CreateTicker() => new PhoneTicker(_looper);

		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

		public string GetHash(string input) => GetMD5Hash(input);

		public string GetMD5Hash(string input)
		{
			using (var md5 = MD5.Create())
				return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
		}

		/// <summary>Android's text sizes in dp.</summary>
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 14;
				case NamedSize.Medium: return 17;
				case NamedSize.Large: return 22;
				case NamedSize.Body: return 16;
				case NamedSize.Caption: return 12;
				case NamedSize.Header: return 14;
				case NamedSize.Title: return 24;
				case NamedSize.Subtitle: return 16;
				default:
					return typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType) ? 18 : 14;
			}
		}

		public Color GetNamedColor(string name) => Color.Default;

		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
			if (!response.IsSuccessStatusCode)
				return null;
			return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
		}

		public IIsolatedStorageFile GetUserStoreForApplication() => new PhoneIsolatedStorage(IsolatedStorageFile.GetUserStoreForApplication());

		/// <summary>Android opens the address in another app (a VIEW intent).</summary>
		public void OpenUriAction(Uri uri)
		{
			var intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionView);
			intent.SetDataAndType(global::Android.Net.Uri.Parse(uri.OriginalString), null);
			global::Android.App.Application.Context.StartActivity(intent);
		}

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ => _looper.Post(() =>
			{
				if (callback())
					timer.Change(interval, Timeout.InfiniteTimeSpan);
				else
					lock (_timers)
						_timers.Remove(timer);
			}), null, Timeout.Infinite, Timeout.Infinite);
			lock (_timers)
				_timers.Add(timer);
			timer.Change(interval, Timeout.InfiniteTimeSpan);
		}

		public void QuitApplication() => _looper.Quit();

		/// <summary>No native view to measure: text takes 8 x 20 dp per character and line.</summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? "";
			return new SizeRequest(new Size(Math.Min(text.Length * 8, widthConstraint), 20));
		}
	}

	/// <summary>Animation frames every 16 ms on the UI thread while something animates.</summary>
	internal sealed class PhoneTicker : Ticker
	{
		private readonly Looper _looper;
		private Timer _timer;

		public PhoneTicker(Looper looper)
		{
			_looper = looper;
		}

		protected override void EnableTimer()
		{
			_timer = new Timer(_ => _looper.Post(() => SendSignals()), null, 16, 16);
		}

		protected override void DisableTimer()
		{
			_timer?.Dispose();
			_timer = null;
		}
	}

	/// <summary>The screen of Android.Views.Display, in dp.</summary>
	internal sealed class PhoneDeviceInfo : DeviceInfo
	{
		private readonly global::Android.Util.DisplayMetrics _metrics = new global::Android.Util.DisplayMetrics();

		public PhoneDeviceInfo()
		{
			new global::Android.Views.Display().GetMetrics(_metrics);
			CurrentOrientation = DeviceOrientation.Portrait;
		}

		public override Size PixelScreenSize => new Size(_metrics.WidthPixels, _metrics.HeightPixels);

		public override Size ScaledScreenSize => new Size(_metrics.WidthPixels / _metrics.Density, _metrics.HeightPixels / _metrics.Density);

		public override double ScalingFactor => _metrics.Density;
	}

	/// <summary>The system styles (Device.Styles); the app names none of them.</summary>
	internal sealed class PhoneResourcesProvider : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
	}

	/// <summary>Application.Properties, kept in PropertyStore.forms in the app's files folder.</summary>
	internal sealed class PhoneDeserializer : IDeserializer
	{
		private const string PropertyStoreFile = "PropertyStore.forms";

		private static string StorePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), PropertyStoreFile);

		public Task<IDictionary<string, object>> DeserializePropertiesAsync()
		{
			if (!File.Exists(StorePath))
				return Task.FromResult<IDictionary<string, object>>(null);
			using (var stream = File.OpenRead(StorePath))
				return Task.FromResult((IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream));
		}

		public Task SerializePropertiesAsync(IDictionary<string, object> properties)
		{
			using (var stream = File.Create(StorePath))
				new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, new Dictionary<string, object>(properties));
			return Task.CompletedTask;
		}
	}

	internal sealed class PhoneIsolatedStorage : IIsolatedStorageFile
	{
		private readonly IsolatedStorageFile _store;

		public PhoneIsolatedStorage(IsolatedStorageFile store)
		{
			_store = store;
		}

		public Task CreateDirectoryAsync(string path)
		{
			_store.CreateDirectory(path);
			return Task.CompletedTask;
		}

		public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(_store.DirectoryExists(path));

		public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(_store.FileExists(path));

		public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(_store.GetLastWriteTime(path));

		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
			Task.FromResult<Stream>(_store.OpenFile(path, mode, access));

		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
			Task.FromResult<Stream>(_store.OpenFile(path, mode, access, share));
	}
}
