using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Runtime;
using BridgeApp.BLE;
using BridgeApp.Droid.Service;
using BridgeApp.Model;
using BridgeApp.Service;
using Java.Lang.Reflect;
using nexus.protocols.ble;
using nexus.protocols.ble.gatt;
using nexus.protocols.ble.scan;
using Xamarin.Forms;

[assembly: Dependency(typeof(BridgeApp.Droid.Service.BLEService))]

namespace BridgeApp.Droid.Service
{
	public class BLEService : IBLEService, IObserver<ConnectionState>
	{
		private BLEServiceCallback _callback;

		private IBluetoothLowEnergyAdapter adapter
		{
			get
			{
				return BluetoothLowEnergyAdapter.ObtainDefaultAdapter(Android.App.Application.Context);
			}
			set
			{
			}
		}

		private byte[] result = new byte[] { };
		private BlePeripheralConnectionRequest connection;

		bool connecting = false;

		public void SetCallback(BLEServiceCallback callback)
		{
			_callback = callback;
		}

		public async Task<bool> StartScan(CancellationToken token)
		{
			await adapter.ScanForBroadcasts(new ScanFilter().SetIgnoreRepeatBroadcasts(false), p =>
			{
				Model.Bridge bridge = new Model.Bridge();
				bridge.mac = ToMac(p.Address);
				bridge.name = p.Advertisement.DeviceName;
				bridge.guid = p.DeviceId.ToString();
				_callback?.OnDiscovered(bridge);
			}, token);
			return true;
		}

		public async Task<byte[]> SendBridgeCommand(string serviceUUID, string characteristicsUUID, byte[] code,
			byte protocolIdentifier)
		{
			var gatt = connection.GattServer;
			byte[] result = new byte[] { };
			if (gatt != null)
			{
				byte[] sndCode = new byte[2 + code.Length];
				sndCode[0] = protocolIdentifier;
				Array.Copy(code, 0, sndCode, 1, code.Length);
				sndCode[sndCode.Length - 1] = BLEConstants.CYCLIC_REDUNDANCY_CHECK;
				try
				{
					result = await gatt.WriteCharacteristicValue(Guid.Parse(serviceUUID),
						Guid.Parse(characteristicsUUID), sndCode);
				}
				catch (GattException)
				{
				}
			}

			return result;
		}

		public async Task<byte[]> SendCustomBridgeCommand(string serviceUUID, string characteristicsUUID, byte[] code)
		{
			var gatt = connection.GattServer;
			byte[] result = new byte[] { };
			if (gatt != null)
			{
				byte[] sndCode = new byte[1 + code.Length];
				Array.Copy(code, 0, sndCode, 0, code.Length);
				sndCode[sndCode.Length - 1] = BLEConstants.CYCLIC_REDUNDANCY_CHECK;
				try
				{
					result = await gatt.WriteCharacteristicValue(Guid.Parse(serviceUUID),
						Guid.Parse(characteristicsUUID), sndCode);
				}
				catch (GattException)
				{
				}
			}

			return result;
		}

		public async Task<byte[]> SendCustomBridgeCommandNoCRC(string serviceUUID, string characteristicsUUID, byte[] code, int loop = 0)
		{
			if (connection.GattServer != null)
			{

				try
				{
					result = await connection.GattServer.WriteCharacteristicValue(Guid.Parse(serviceUUID),
						Guid.Parse(characteristicsUUID), code);
					return result;
				}
				catch (GattException e)
				{
					if (loop < 10)
					{
						return result = await SendCustomBridgeCommandNoCRC(serviceUUID, characteristicsUUID, code, ++loop);
					}
					else
					{
						return result = new byte[0];
					}
					
				}
			}
			else
			{
				return new byte[0];
			}
		}

		public async Task<byte[]> SendReadCommand(string serviceUUID, string characteristicsUUID, byte identifier)
		{
			var gatt = connection.GattServer;
			byte[] result = new byte[] { };
			if (gatt != null)
			{
				byte[] sndCode = new byte[3];
				sndCode[0] = identifier;
				try
				{
					result = await gatt.WriteCharacteristicValue(Guid.Parse(serviceUUID),
						Guid.Parse(characteristicsUUID), sndCode);
				}
				catch (GattException)
				{
				}
			}

			return result;
		}

		public async Task<byte[]> SendCharacteristicsValue(string serviceUUID, string characteristicsUUID, byte[] value)
		{
			var gatt = connection.GattServer;
			byte[] result = new byte[] { };
			if (gatt != null)
			{
				try
				{
					result = await gatt.WriteCharacteristicValue(Guid.Parse(serviceUUID),
						Guid.Parse(characteristicsUUID), value);

				}
				catch (GattException)
				{
				}
			}

			return result;
		}

		private string ByteString(byte[] arr)
		{
			var sb = new System.Text.StringBuilder();
			foreach (byte b in arr)
				sb.Append(b);
			return sb.ToString();
		}

		private string ToMac(byte[] bytes)
		{
			var sb = new System.Text.StringBuilder();
			for (int i = 0; i < bytes.Length; i++)
			{
				sb.Append(string.Format("{0:x2}", bytes[i]));
				if (i < bytes.Length - 1)
				{
					sb.Append(":");
				}
			}

			return sb.ToString();
		}

		public async Task<byte> ReadValue(string serviceUUID, string characteristicsUUID)
		{
			var gatt = connection.GattServer;
			byte result = 0;
			if (gatt != null)
			{
				try
				{
					byte[] data = await gatt.ReadCharacteristicValue(Guid.Parse(serviceUUID), Guid.Parse(characteristicsUUID));
					result = data[0];

				}
				catch (GattException)
				{
				}
			}

			return result;
		}

		public async Task<byte[]> ReadValues(string serviceUUID, string characteristicsUUID)
		{
			var gatt = connection.GattServer;
			byte[] result = new byte[] { };
			if (gatt != null)
			{
				try
				{
					result = await gatt.ReadCharacteristicValue(Guid.Parse(serviceUUID),
						Guid.Parse(characteristicsUUID));

				}
				catch (GattException)
				{
				}
			}

			return result;
		}

		public async void HandleByAddress(ConnectionProgress progress)
		{
			if (progress == ConnectionProgress.NotConnected)
			{
				_callback.OnDisconnected();
			}
		}

		public async void ConnectByAddress(string address)
		{
			Guid guid = new Guid(address);
				connection = await adapter.ConnectToDevice(guid, HandleByAddress);
				if (connection.IsSuccessful() && connection.GattServer != null)
				{
					refreshDeviceCache();
					await Task.Delay(1000);
					Model.Bridge bridge = new Model.Bridge();
					bridge.mac = ToMac(connection.GattServer.Address);
					bridge.name = connection.GattServer.Advertisement.DeviceName;
					bridge.guid = connection.GattServer.DeviceId.ToString();
					_callback.OnConnected(bridge);
					connection.GattServer.Subscribe(this);
				}
				else
				{
					_callback.OnDisconnected();
				}

			connecting = false;
		}

		private void refreshDeviceCache()
		{
			ConnectCallBack connectCallback = new ConnectCallBack();

			var btManager = (BluetoothManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.BluetoothService);
			IEnumerable<BluetoothDevice> devices = btManager.GetConnectedDevices(Android.Bluetooth.ProfileType.Gatt);
			foreach (var device in devices)
			{
				var gatt = device.ConnectGatt(global::Android.App.Application.Context, false, connectCallback);


				var refreshMethod = gatt.Class.GetMethod("refresh", null);
				if (refreshMethod != null)
				{
					try
					{
						refreshMethod.Invoke(gatt, null);
					}
					catch (Exception)
					{
					}
				}
				gatt?.Close();
			}
		}

		public async void Connect(string guidString)
		{
			IBlePeripheral device = null;
			Guid guid = Guid.Parse(guidString);
			foreach (var d in adapter.DiscoveredPeripherals)
			{
				if (guid.Equals(d.DeviceId))
				{
					device = d;
				}
			}

			if (device == null)
			{
				return;
			}

			if (connection.GattServer != null)
			{
				await connection.GattServer?.Disconnect();
			}

			connection = await adapter.ConnectToDevice(device, TimeSpan.FromSeconds(50), progress =>
			{
				if (progress == ConnectionProgress.Connected)
				{
					refreshDeviceCache();
					Model.Bridge bridge = new Model.Bridge();
					bridge.mac = ToMac(device.Address);
					bridge.name = device.Advertisement.DeviceName;
					bridge.guid = device.DeviceId.ToString();
					_callback.OnConnected(bridge);
				}
				else if (progress == ConnectionProgress.NotConnected)
				{
					_callback.OnDisconnected();
				}
			});
			if (connection.IsSuccessful() && connection.GattServer != null)
			{
				connection.GattServer.Subscribe(this);
			}
			else
			{
				_callback.OnDisconnected();
			}
		}

		public async void Disconnect()
		{
			await connection.GattServer.Disconnect();
			var c = adapter.CurrentState;
		}

		public bool BLEnabled()
		{
			return BluetoothAdapter.DefaultAdapter.IsEnabled;
		}

		public bool EnableBL()
		{
			return BluetoothAdapter.DefaultAdapter.Enable();
		}

		public void OnNext(ConnectionState value)
		{
			if (value == ConnectionState.Disconnected)
			{
				_callback.OnDisconnected();
			}
		}

		public void OnError(Exception error)
		{
		}

		public void OnCompleted()
		{
		}

		public async Task<bool> CheckIfCharacteristicAvailable(string service, string characteristic)
		{
			var charachteristics = await connection.GattServer.ListServiceCharacteristics(new Guid(service));
			foreach (var c in charachteristics)
			{
				if (c.CompareTo(new Guid(characteristic)) == 0)
				{
					return true;
				}
			}

			return false;
		}

		public async Task<bool> ReconnectScan(string guid)
		{
			var cts = new CancellationTokenSource(new TimeSpan(0, 0, 20));
			await adapter.ScanForBroadcasts(new ScanFilter().SetIgnoreRepeatBroadcasts(false), p =>
			{
				if (p.DeviceId.ToString().Equals(guid) && !connecting)
				{
					connecting = true;
					cts.Cancel();
					Model.Bridge bridge = new Model.Bridge();
					bridge.mac = ToMac(p.Address);
					bridge.name = p.Advertisement.DeviceName;
					bridge.guid = p.DeviceId.ToString();
					ConnectByAddress(bridge.guid);
				}
			}, cts.Token);
			return true;
		}
	}

	public class ConnectCallBack : BluetoothGattCallback
	{
		public override void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status,
			[GeneratedEnum] ProfileState newState)
		{
			var services = gatt.Services;
			base.OnConnectionStateChange(gatt, status, newState);
		}

		public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
		{
			base.OnCharacteristicChanged(gatt, characteristic);
		}
	}
}
