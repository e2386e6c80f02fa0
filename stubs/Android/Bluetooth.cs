// Stand-in for Mono.Android's Android.Bluetooth: the adapter (on, or off with BRIDGEAPP_BLUETOOTH=off),
// the manager's connected GATT devices (those the nexus.protocols.ble adapter holds connections to)
// and a GATT client.
using System.Collections.Generic;
using System.Linq;

namespace Android.Bluetooth
{
	public enum ProfileType
	{
		Gatt = 7
	}

	public enum GattStatus
	{
		Success = 0
	}

	public enum ProfileState
	{
		Disconnected = 0,
		Connected = 2
	}

	public sealed class BluetoothAdapter : Java.Lang.Object
	{
		public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

		public bool IsEnabled { get; private set; } = System.Environment.GetEnvironmentVariable("BRIDGEAPP_BLUETOOTH") != "off";

		public bool Enable()
		{
			IsEnabled = true;
			return true;
		}
	}

	public sealed class BluetoothManager : Java.Lang.Object
	{
		public IList<BluetoothDevice> GetConnectedDevices(ProfileType profile)
		{
			return nexus.protocols.ble.BluetoothLowEnergyAdapter.Adapter.Connected
				.Select(p => new BluetoothDevice()).ToList();
		}
	}

	public sealed class BluetoothDevice : Java.Lang.Object
	{
		internal BluetoothDevice()
		{
		}

		/// <summary>A second GATT client to the device; it is closed before it would report.</summary>
		public BluetoothGatt ConnectGatt(Android.Content.Context context, bool autoConnect, BluetoothGattCallback callback)
		{
			return new BluetoothGatt();
		}
	}

	public sealed class BluetoothGatt : Java.Lang.Object
	{
		public IList<BluetoothGattService> Services { get; } = new List<BluetoothGattService>();

		/// <summary>The hidden refresh(): drops the client's cached services.</summary>
		public bool Refresh()
		{
			Services.Clear();
			return true;
		}

		/// <summary>Nothing is held open by this client.</summary>
		public void Close()
		{
		}
	}

	public abstract class BluetoothGattCallback : Java.Lang.Object
	{
		public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
		{
		}

		public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
		{
		}
	}

	public sealed class BluetoothGattService : Java.Lang.Object
	{
	}

	public sealed class BluetoothGattCharacteristic : Java.Lang.Object
	{
	}
}
