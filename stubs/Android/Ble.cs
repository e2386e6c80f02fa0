// Stand-in for nexus.protocols.ble (ble.net) on Android: the adapter and the types BLEService
// uses. The adapter sees the devices in BluetoothLowEnergyAdapter.Adapter.InRange (the simulated
// bridge): scanning reports their advertisements, connecting asks the device for its GATT server.
// Scan results come on the phone's main thread, as Android's do; connection progress goes through
// Progress<T>, as in ble.net.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using nexus.protocols.ble.scan;

namespace nexus.protocols.ble.scan
{
	public interface IScanFilter
	{
		bool IgnoreRepeatBroadcasts { get; }
	}

	public sealed class ScanFilter : IScanFilter
	{
		public bool IgnoreRepeatBroadcasts { get; private set; }

		public ScanFilter SetIgnoreRepeatBroadcasts(bool ignore)
		{
			IgnoreRepeatBroadcasts = ignore;
			return this;
		}
	}

	public interface IBleAdvertisement
	{
		string DeviceName { get; }
	}

	public interface IBlePeripheral
	{
		byte[] Address { get; }
		IBleAdvertisement Advertisement { get; }
		Guid DeviceId { get; }
	}
}

namespace nexus.protocols.ble.gatt
{
	public class GattException : Exception
	{
		public GattException(string message) : base(message)
		{
		}
	}
}

namespace nexus.protocols.ble
{
	public enum ConnectionState
	{
		Disconnected = 0,
		Disconnecting = 1,
		Connecting = 2,
		Connected = 3
	}

	public enum ConnectionProgress
	{
		/// <summary>Named by the head; never reported.</summary>
		NotConnected = -3,
		SearchingForDevice = -2,
		Disconnected = 0,
		Disconnecting = 1,
		Connecting = 2,
		Connected = 3
	}

	public enum ConnectionResult
	{
		ConnectionAttemptCancelled = 1,
		Success = 0xff
	}

	public enum EnabledDisabledState
	{
		Disabled,
		Enabled
	}

	public interface IBleGattServerConnection : IBlePeripheral, IObservable<ConnectionState>
	{
		Task<byte[]> WriteCharacteristicValue(Guid service, Guid characteristic, byte[] value);
		Task<byte[]> ReadCharacteristicValue(Guid service, Guid characteristic);
		Task<IEnumerable<Guid>> ListServiceCharacteristics(Guid service);
		Task Disconnect();
	}

	/// <summary>A device within radio range: it advertises itself and serves GATT connections.</summary>
	public interface IBleDevice : IBlePeripheral
	{
		IBleGattServerConnection Connect();
	}

	public struct BlePeripheralConnectionRequest
	{
		public BlePeripheralConnectionRequest(ConnectionResult result, IBleGattServerConnection gattServer)
		{
			ConnectionResult = result;
			GattServer = gattServer;
		}

		public ConnectionResult ConnectionResult { get; }
		public IBleGattServerConnection GattServer { get; }

		public bool IsSuccessful() => ConnectionResult == ConnectionResult.Success;
	}

	public interface IBluetoothLowEnergyAdapter
	{
		IEnumerable<IBlePeripheral> DiscoveredPeripherals { get; }
		EnabledDisabledState CurrentState { get; }

		Task ScanForBroadcasts(IScanFilter filter, Action<IBlePeripheral> discovered, CancellationToken ct);
		Task<BlePeripheralConnectionRequest> ConnectToDevice(Guid id, Action<ConnectionProgress> progress);
		Task<BlePeripheralConnectionRequest> ConnectToDevice(IBlePeripheral device, TimeSpan timeout, Action<ConnectionProgress> progress);
	}

	public static class BluetoothLowEnergyAdapter
	{
		/// <summary>The phone's one adapter, the simulated bridge in range.</summary>
		public static PhoneBleAdapter Adapter { get; } = new PhoneBleAdapter { InRange = { new SimulatedBridge() } };

		/// <summary>ble.net keeps the activity to ask the user to switch Bluetooth on; it is on.</summary>
		public static void Init(Android.App.Activity activity)
		{
		}

		/// <summary>Carries the answer to that request; none is made.</summary>
		public static void OnActivityResult(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
		{
		}

		public static IBluetoothLowEnergyAdapter ObtainDefaultAdapter(Android.Content.Context context) => Adapter;
	}

	public sealed class PhoneBleAdapter : IBluetoothLowEnergyAdapter
	{
		private static readonly TimeSpan AdvertisingInterval = TimeSpan.FromMilliseconds(500);
		private static readonly TimeSpan DefaultConnectTimeout = TimeSpan.FromSeconds(5);

		private readonly List<IBlePeripheral> _discovered = new List<IBlePeripheral>();
		private readonly List<IBleGattServerConnection> _connected = new List<IBleGattServerConnection>();

		internal PhoneBleAdapter()
		{
		}

		/// <summary>The devices within radio range (a simulated device is added here).</summary>
		public List<IBleDevice> InRange { get; } = new List<IBleDevice>();

		/// <summary>The GATT servers connected through this adapter and not yet disconnected.</summary>
		public IReadOnlyList<IBleGattServerConnection> Connected
		{
			get { lock (_connected) return _connected.ToArray(); }
		}

		public IEnumerable<IBlePeripheral> DiscoveredPeripherals
		{
			get { lock (_discovered) return _discovered.ToArray(); }
		}

		public EnabledDisabledState CurrentState =>
			Android.Bluetooth.BluetoothAdapter.DefaultAdapter.IsEnabled ? EnabledDisabledState.Enabled : EnabledDisabledState.Disabled;

		private IBleDevice[] Devices()
		{
			lock (InRange) return InRange.ToArray();
		}

		/// <summary>Reports the advertisements heard until cancelled, then completes.</summary>
		public async Task ScanForBroadcasts(IScanFilter filter, Action<IBlePeripheral> discovered, CancellationToken ct)
		{
			var heard = new HashSet<Guid>();
			while (!ct.IsCancellationRequested)
			{
				foreach (var device in Devices())
				{
					lock (_discovered)
					{
						_discovered.RemoveAll(p => p.DeviceId == device.DeviceId);
						_discovered.Add(device);
					}
					if (heard.Add(device.DeviceId) || !filter.IgnoreRepeatBroadcasts)
						Android.OS.Looper.MainLooper.Post(() =>
						{
							if (!ct.IsCancellationRequested)
								discovered(device);
						});
				}
				try
				{
					await Task.Delay(AdvertisingInterval, ct).ConfigureAwait(false);
				}
				catch (TaskCanceledException)
				{
				}
			}
		}

		/// <summary>Looks for the device until the default timeout, then connects to it.</summary>
		public async Task<BlePeripheralConnectionRequest> ConnectToDevice(Guid id, Action<ConnectionProgress> progress)
		{
			var reporter = new Progress<ConnectionProgress>(progress);
			var deadline = DateTime.UtcNow + DefaultConnectTimeout;
			((IProgress<ConnectionProgress>)reporter).Report(ConnectionProgress.SearchingForDevice);
			while (true)
			{
				var device = Devices().FirstOrDefault(d => d.DeviceId == id);
				if (device != null)
					return Connect(device, reporter);
				if (DateTime.UtcNow >= deadline)
					return new BlePeripheralConnectionRequest(ConnectionResult.ConnectionAttemptCancelled, null);
				await Task.Delay(AdvertisingInterval).ConfigureAwait(false);
			}
		}

		/// <summary>Connects to a device still in range, else fails once the timeout has passed.</summary>
		public async Task<BlePeripheralConnectionRequest> ConnectToDevice(IBlePeripheral device, TimeSpan timeout, Action<ConnectionProgress> progress)
		{
			var reporter = new Progress<ConnectionProgress>(progress);
			var inRange = Devices().FirstOrDefault(d => d.DeviceId == device.DeviceId);
			if (inRange == null)
			{
				await Task.Delay(timeout).ConfigureAwait(false);
				return new BlePeripheralConnectionRequest(ConnectionResult.ConnectionAttemptCancelled, null);
			}
			return Connect(inRange, reporter);
		}

		private BlePeripheralConnectionRequest Connect(IBleDevice device, IProgress<ConnectionProgress> progress)
		{
			progress.Report(ConnectionProgress.Connecting);
			var server = device.Connect();
			lock (_connected)
				_connected.Add(server);
			server.Subscribe(new ConnectionWatcher(this, server));
			progress.Report(ConnectionProgress.Connected);
			return new BlePeripheralConnectionRequest(ConnectionResult.Success, server);
		}

		private sealed class ConnectionWatcher : IObserver<ConnectionState>
		{
			private readonly PhoneBleAdapter _adapter;
			private readonly IBleGattServerConnection _server;

			public ConnectionWatcher(PhoneBleAdapter adapter, IBleGattServerConnection server)
			{
				_adapter = adapter;
				_server = server;
			}

			public void OnNext(ConnectionState value)
			{
				if (value == ConnectionState.Disconnected)
					lock (_adapter._connected)
						_adapter._connected.Remove(_server);
			}

			public void OnError(Exception error)
			{
			}

			public void OnCompleted()
			{
			}
		}
	}
}
