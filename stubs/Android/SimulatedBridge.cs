// Stand-in for the bridge itself (the BLE-to-IR device the app drives), within the phone's radio
// range: it advertises a name and a MAC and serves one GATT connection at a time. The bridge
// service takes commands on its input characteristic and puts each answer, [id, len, data..., 0],
// on its output characteristic; it keeps what is set. IR frames (first byte 0x69/0x6A/0x6B) are
// recorded and printed ("ir: 69 01 11 01 00"). Device Information gives the version strings; the
// OTA characteristics take a firmware image (start, challenge, CRC-checked chunks, done), whose
// first 16 bytes ("VERSION x.y.z", NUL padded) become the firmware version.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using nexus.protocols.ble.gatt;
using nexus.protocols.ble.scan;

namespace nexus.protocols.ble
{
	public sealed class SimulatedBridge : IBleDevice, IBleAdvertisement
	{
		private const byte Ack = 0x11;
		private const byte Nak = 0x1F;

		public static readonly Guid BridgeService = Guid.Parse("62700000-795E-425A-9FF1-C16F8E199012");
		public static readonly Guid Input = Guid.Parse("62701001-795E-425A-9FF1-C16F8E199012");
		public static readonly Guid Output = Guid.Parse("62701002-795E-425A-9FF1-C16F8E199012");
		public static readonly Guid OtaIn = Guid.Parse("302ac5cf-3efb-4646-89df-141bc3cd0548");
		public static readonly Guid OtaOut = Guid.Parse("fd8623e9-e153-4009-872d-18c62345525a");
		public static readonly Guid DeviceInformation = Gatt(0x180A);

		private readonly object _gate = new object();
		private byte[] _output = new byte[0];
		private byte[] _otaOut = new byte[0];
		private TimeSpan _clockOffset;
		private MemoryStream _image;
		private int _imageLength;
		private Connection _connection;

		/// <summary>Raised (on the writer's thread) with each line the bridge prints.</summary>
		public static event Action<string> Printed;

		public string DeviceName { get; private set; } = "Bridge-4A21";
		public byte[] Address { get; } = { 0x00, 0x1E, 0xC0, 0x4A, 0x21, 0x07 };
		public Guid DeviceId { get; } = Guid.Parse("00000000-0000-0000-0000-001ec04a2107");
		public IBleAdvertisement Advertisement => this;

		public string FirmwareVersion { get; private set; } = "1.0.0";
		public string HardwareVersion { get; } = "rev B";
		public string SoftwareVersion { get; } = "3.0.4";
		public byte Battery { get; } = 87;
		public byte IrPower { get; private set; } = 50;
		public byte KeypadBrightness { get; private set; } = 75;
		/// <summary>Ambient light in 0.1 lux.</summary>
		public ushort Light { get; } = 3215;
		/// <summary>The bridge's clock, as last set (running on from there).</summary>
		public DateTime Clock => DateTime.Now + _clockOffset;
		public DateTime? ClockSetAt { get; private set; }

		public bool IsConnected
		{
			get { lock (_gate) return _connection != null; }
		}

		private static Guid Gatt(ushort id) => Guid.Parse(id.ToString("X8") + "-0000-1000-8000-00805F9B34FB");

		public IBleGattServerConnection Connect()
		{
			lock (_gate)
				return _connection = new Connection(this);
		}

		private byte[] Write(Guid service, Guid characteristic, byte[] value)
		{
			lock (_gate)
			{
				if (service == BridgeService && characteristic == Input)
					Command(value);
				else if (service == BridgeService && characteristic == OtaIn)
					Flash(value);
				else
					throw new GattException("No writable characteristic " + characteristic);
				return value;
			}
		}

		private byte[] Read(Guid service, Guid characteristic)
		{
			lock (_gate)
			{
				if (service == BridgeService && characteristic == Output)
					return _output.ToArray();
				if (service == BridgeService && characteristic == OtaOut)
					return _otaOut.ToArray();
				if (service == DeviceInformation && characteristic == Gatt(0x2A26))
					return Encoding.UTF8.GetBytes(FirmwareVersion);
				if (service == DeviceInformation && characteristic == Gatt(0x2A27))
					return Encoding.UTF8.GetBytes(HardwareVersion);
				if (service == DeviceInformation && characteristic == Gatt(0x2A28))
					return Encoding.UTF8.GetBytes(SoftwareVersion);
				throw new GattException("No readable characteristic " + characteristic);
			}
		}

		private IEnumerable<Guid> Characteristics(Guid service)
		{
			if (service == BridgeService)
				return new[] { Input, Output, OtaIn, OtaOut };
			if (service == DeviceInformation)
				return new[] { Gatt(0x2A26), Gatt(0x2A27), Gatt(0x2A28) };
			return new Guid[0];
		}

		/// <summary>A frame on the input characteristic: [id, len, data..., crc]; len 0 asks for the value.</summary>
		private void Command(byte[] frame)
		{
			if (frame.Length == 0)
				return;
			byte id = frame[0];
			bool set = frame.Length > 2 && frame[1] > 0;
			switch (id)
			{
				case 0x69:
				case 0x6A:
				case 0x6B:
					Printed?.Invoke("ir: " + BitConverter.ToString(frame).Replace('-', ' '));
					return;
				case 0x30:
					Answer(id, Battery);
					return;
				case 0x16:
					if (set)
						IrPower = frame[2];
					Answer(id, IrPower);
					return;
				case 0x10:
					if (set)
						KeypadBrightness = frame[2];
					Answer(id, KeypadBrightness);
					return;
				case 0x41:
					Answer(id, (byte)(Light & 0xFF), (byte)(Light >> 8));
					return;
				case 0x1A:
					if (set && frame.Length >= 8)
					{
						var clock = new DateTime(2000 + frame[2], frame[3], frame[4], frame[5], frame[6], frame[7]);
						_clockOffset = clock - DateTime.Now;
						ClockSetAt = clock;
					}
					var now = Clock;
					Answer(id, (byte)(now.Year - 2000), (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second);
					return;
				case 0x5A:
					DeviceName = Encoding.UTF8.GetString(frame, 1, Math.Min(16, frame.Length - 1)).TrimEnd('\0');
					return;
			}
		}

		private void Answer(byte id, params byte[] data)
		{
			_output = new[] { id, (byte)data.Length }.Concat(data).Concat(new byte[] { 0 }).ToArray();
		}

		/// <summary>A frame on the OTA characteristic; the answer [id, 1, ack or nak, 0] goes to OTA out.</summary>
		private void Flash(byte[] frame)
		{
			bool ok = false;
			switch (frame.Length > 0 ? frame[0] : 0)
			{
				case 0x10:
					ok = frame.Length >= 5;
					if (ok)
					{
						_imageLength = frame[1] << 24 | frame[2] << 16 | frame[3] << 8 | frame[4];
						_image = new MemoryStream();
					}
					break;
				case 0x12:
					ok = _image != null;
					break;
				case 0x14:
					if (_image == null || frame.Length < 10 || frame[1] != frame.Length - 2)
						break;
					var data = frame.Skip(10).ToArray();
					ok = BitConverter.ToUInt32(frame, 6) == Crc32Mpeg2(data);
					if (ok)
					{
						_image.Position = BitConverter.ToUInt32(frame, 2);
						_image.Write(data, 0, data.Length);
					}
					break;
				case 0x40:
					ok = _image != null && _image.Length >= 16 && _image.Length == _imageLength;
					if (ok)
					{
						var head = Encoding.ASCII.GetString(_image.ToArray(), 0, 16).TrimEnd('\0');
						if (head.StartsWith("VERSION "))
							FirmwareVersion = head.Substring(8);
					}
					_image = null;
					break;
			}
			_otaOut = new byte[] { frame.Length > 0 ? frame[0] : (byte)0, 1, ok ? Ack : Nak, 0 };
		}

		private static uint Crc32Mpeg2(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				crc ^= (uint)b << 24;
				for (int i = 0; i < 8; i++)
					crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ 0x04C11DB7 : crc << 1;
			}
			return crc;
		}

		/// <summary>The GATT server side of one connection; once disconnected every call fails.</summary>
		private sealed class Connection : IBleGattServerConnection
		{
			private readonly SimulatedBridge _bridge;
			private readonly List<IObserver<ConnectionState>> _observers = new List<IObserver<ConnectionState>>();
			private bool _open = true;

			public Connection(SimulatedBridge bridge)
			{
				_bridge = bridge;
			}

			public byte[] Address => _bridge.Address;
			public IBleAdvertisement Advertisement => _bridge;
			public Guid DeviceId => _bridge.DeviceId;

			private SimulatedBridge Bridge
			{
				get
				{
					lock (_bridge._gate)
						if (!_open || _bridge._connection != this)
							throw new GattException("The connection to the bridge is lost.");
					return _bridge;
				}
			}

			public Task<byte[]> WriteCharacteristicValue(Guid service, Guid characteristic, byte[] value) =>
				Task.FromResult(Bridge.Write(service, characteristic, value));

			public Task<byte[]> ReadCharacteristicValue(Guid service, Guid characteristic) =>
				Task.FromResult(Bridge.Read(service, characteristic));

			public Task<IEnumerable<Guid>> ListServiceCharacteristics(Guid service) =>
				Task.FromResult(Bridge.Characteristics(service));

			public Task Disconnect()
			{
				IObserver<ConnectionState>[] observers;
				lock (_bridge._gate)
				{
					if (!_open)
						return Task.CompletedTask;
					_open = false;
					if (_bridge._connection == this)
						_bridge._connection = null;
					observers = _observers.ToArray();
				}
				foreach (var observer in observers)
					observer.OnNext(ConnectionState.Disconnected);
				return Task.CompletedTask;
			}

			public IDisposable Subscribe(IObserver<ConnectionState> observer)
			{
				lock (_bridge._gate)
					_observers.Add(observer);
				return new Unsubscriber(() =>
				{
					lock (_bridge._gate)
						_observers.Remove(observer);
				});
			}
		}

		private sealed class Unsubscriber : IDisposable
		{
			private readonly Action _dispose;

			public Unsubscriber(Action dispose)
			{
				_dispose = dispose;
			}

			public void Dispose() => _dispose();
		}
	}
}
