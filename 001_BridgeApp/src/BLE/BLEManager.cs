/*
 * Singleton front end for a platform Bluetooth service taken from DependencyService: it forwards
 * scan, connect, read and write calls to that service and receives its connect, disconnect and
 * discovery callbacks. Those callbacks update the current and last bridge and are passed on to
 * registered observers. The reconnect methods depend on an earlier OnConnected call having stored
 * a last bridge. IR command bytes are packed from a bit array before they are sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BridgeApp.Model;
using BridgeApp.Resources.Values;
using BridgeApp.Service;
using BridgeApp.View.DialogPages;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace BridgeApp.BLE
{
    /// <summary>
    /// Implements the service callback so that the platform service can report events back to this
    /// single instance.
    /// </summary>
    public class BLEManager : BLEServiceCallback
    {
        /// <summary>
        /// Created on the first GetInstance call and reused after that.
        /// </summary>
        private static BLEManager _instance;
        private IBLEService _service;
        private List<BLEObserver> _observers;

        /// <summary>
        /// Holds the currently connected bridge; OnConnected sets it and OnDisconnected sets it
        /// back to null.
        /// </summary>
        public Bridge bridge { get; private set; }
        /// <summary>
        /// Set only in OnConnected and never cleared, so it still holds the last connected bridge
        /// after a disconnect, which is what the reconnect methods use.
        /// </summary>
        private Bridge lastBridge;

        public static BLEManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new BLEManager();
            }
            return _instance;
        }

        /// <summary>
        /// This field initializer runs before the constructor body, so the service is already there
        /// when callbacks start arriving.
        /// </summary>
        protected INotificationService _notificationService = DependencyService.Get<INotificationService>();

        /// <summary>
        /// Controls only the short disconnect alert; observers are notified whether or not it is
        /// set.
        /// </summary>
        public bool showDisconnectAlert { get; set; } = true;

        private BLEManager()
        {
            _service = DependencyService.Get<IBLEService>();
            // Registers this instance so that the service's connect, disconnect and discovery
            // events reach the On* methods below.
            _service.SetCallback(this);
            _observers = new List<BLEObserver>();
        }

        /// <summary>
        /// Runs the action at once on iOS or when Bluetooth is already on. Otherwise the action
        /// runs only after the user accepts the dialog and the popup has closed; if the user
        /// cancels, it never runs. Because the method is async void, callers cannot await it.
        /// </summary>
        public async void RequestEnableBluetooth(Action action = null)
        {
            if (!_service.BLEnabled() && !ResourceProvider.iOS)
            {
                PopupPage dialog = new OkCancelDialog(
                    Strings.BluetoothDialog,
                    async () =>
                    {
                        _service.EnableBL();
                        await PopupNavigation.Instance.PopAsync();
                        action?.Invoke();
                    },
                    async () => {
                        DependencyService.Get<INotificationService>().ShortAlert(Strings.BluetoothAlert);
                        await PopupNavigation.Instance.PopAsync();
                    }
                );
                await PopupNavigation.Instance.PushAsync(dialog);
            }
            else
            {
                action?.Invoke();
            }
        }

        public async Task<bool> Scan(CancellationToken token)
        {
            return await _service.StartScan(token);
        }

        public void Connect(Bridge bridge)
        {
            _service.Connect(bridge.guid);
        }

        public void ConnectByAddress(String address)
        {
            _service.ConnectByAddress(address);
        }

        /// <summary>
        /// Passes the stored guid as the address, so it fails if no bridge has connected yet.
        /// </summary>
        public void ReConnectAddress()
        {
            _service.ConnectByAddress(lastBridge.guid);
        }

        public void ReConnect()
        {
            _service.Connect(lastBridge.guid);
        }

        public void ReconnectScan()
        {
            _service.ReconnectScan(lastBridge.guid);
        }

        /// <summary>
        /// Check if OTA is unlocked
        /// </summary>
        /// <returns>Returns true if OTA is unlocked; otherwise false</returns>
        public async Task<bool> CheckIfOtaUnlocked()
        {
            // OTA counts as unlocked when this characteristic is present under this service; the
            // characteristic's value is not read.
            return await _service.CheckIfCharacteristicAvailable(
                                    BLEConstants.BT_OTA_SERVICE,
                                    BLEConstants.BT_OTA_DATA
                                        );
        }

        public async Task<byte> ReadValue(String serviceUUDI, String characteristicsUUID)
        {
            return await _service.ReadValue(serviceUUDI, characteristicsUUID);
        }

        public async Task<byte[]> ReadValues(String serviceUUDI, String characteristicsUUID)
        {
            return await _service.ReadValues(serviceUUDI, characteristicsUUID);
        }

        /// <summary>
        /// Sends a command (IR pulses) to the bridge
        /// </summary>
        /// <param name="serviceUUID">The service ID</param>
        /// <param name="characteristicsUUID">The characteristics ID</param>
        /// <param name="code">The command</param>
        /// <param name="protocolIdentifier">The protocol identifier</param>
        public async Task<byte[]> SendBridgeCommand(String serviceUUID, String characteristicsUUID, byte[] code, byte protocolIdentifier)
        {
            // The caller passes one element per bit, and these are packed into header-prefixed
            // bytes before sending.
            code = BuildCodeSequence(code);
            return await _service.SendBridgeCommand(serviceUUID, characteristicsUUID, code, protocolIdentifier);
        }

        /// <summary>
        /// Sends a custom Bridge command
        /// </summary>
        /// <param name="serviceUUID">The service ID</param>
        /// <param name="characteristicsUUID">The characteristics ID</param>
        /// <param name="code">The command</param>
        /// 
        public async Task<byte[]> SendCustomBridgeCommand(String serviceUUID, String characteristicsUUID, byte[] code)
        {
            return await _service.SendCustomBridgeCommand(serviceUUID, characteristicsUUID, code);
        }

        /// <summary>
        /// Sends a custom Bridge command without CRC
        /// </summary>
        /// <param name="serviceUUID">The service ID</param>
        /// <param name="characteristicsUUID">The characteristics ID</param>
        /// <param name="code">The command</param>
        /// 
        public async Task<byte[]> SendCustomBridgeCommandNoCRC(String serviceUUID, String characteristicsUUID, byte[] code)
        {
            // Passes 0 as the fourth argument to the service.
            return await _service.SendCustomBridgeCommandNoCRC(serviceUUID, characteristicsUUID, code, 0);
        }

        /// <summary>
        /// Reads a value from the bridge
        /// </summary>
        /// <param name="serviceUUID">The service ID</param>
        /// <param name="characteristicsUUID">The characteristics ID</param>
        /// <param name="identifier">The reading identifier</param>
        /// 
        public async Task<byte[]> SendReadCommand(String serviceUUID, String characteristicsUUID, byte identifier)
        {
            return await _service.SendReadCommand(serviceUUID, characteristicsUUID, identifier);
        }

        public async Task<byte[]> SendCharacteristicsValue(String serviceUUID, String characteristicsUUID, byte[] value)
        {
            return await _service.SendCharacteristicsValue(serviceUUID, characteristicsUUID, value);
        }

        /// <summary>
        /// Example: 32 bit elements give a 5-byte array with header 32/16 = 2, then one byte for
        /// each group of 8 elements. With 20 elements, integer division gives header 1 and two
        /// bytes, so the last 4 elements are dropped.
        /// </summary>
        private byte[] BuildCodeSequence(byte[] code) 
        {
            byte[] sequence = new byte[code.Length / 8 + 1];
            sequence[0] = (byte)(code.Length / 16);
            for (int i = 1; i <= (code.Length / 8); i++)
            {
                // The BinaryToDecimal result is turned into text, parsed in base 10 and then cast
                // to a byte.
                sequence[i] = (byte)Convert.ToInt32(IRManager.BinaryToDecimal(code.Skip((i - 1)*8).Take(8).ToArray()).ToString(), 10);
            }
            return sequence;
        }
        

        /*
         * 
         * OBSERVABLE - OBSERVER
         * 
         **/
        public interface BLEObserver
        {
            void DeviceFound(Bridge bridge);
            void DeviceConnected(Bridge bridge);
            void DeviceDisconnected();
        }

        /// <summary>
        /// A duplicate registration is ignored, so each observer gets each event at most once.
        /// </summary>
        public void AddObserver(BLEObserver observer)
        {
            if (!_observers.Contains(observer))
            {
                _observers.Add(observer);
            }
        }

        /// <summary>
        /// Removing an observer that is not registered does nothing.
        /// </summary>
        public void RemoveObserver(BLEObserver observer)
        {
            if (_observers.Contains(observer))
            {
                _observers.Remove(observer);
            }
        }

        /*
         * Called when a device is connected successfully
         * */
        public void OnConnected(Bridge bridge)
        {
            // The parameter hides the property, which is why this is needed; both fields are
            // updated before any observer runs.
            this.bridge = lastBridge = bridge;
            foreach (BLEObserver observer in _observers)
            {
                // Each observer gets its own main-thread dispatch, and the foreach variable is
                // captured afresh on each pass.
                Device.BeginInvokeOnMainThread(() =>
                {
                    observer.DeviceConnected(bridge);
                });
            }
        }

        public void Disconnect()
        {
            _service.Disconnect();
        }

        public void OnDisconnected()
        {
            // The bridge is cleared right away on the calling thread; the alert and the observer
            // calls run later together on the main thread.
            bridge = null;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (showDisconnectAlert)
                {
                    _notificationService.ShortAlert(Strings.BluetoothDisconnected);
                }
                foreach (BLEObserver observer in _observers)
                {
                    observer.DeviceDisconnected();
                }
            });
        }
        /*
         * Called when a device is spontaneously discovered, 
         * e.g. when a scan has been started
         * 
         * */
        public void OnDiscovered(Bridge bridge)
        {
            // Unlike the connect and disconnect callbacks, observers are called directly on the
            // service's thread without going to the main thread, over a copy of the list.
            foreach (BLEObserver observer in _observers.ToList())
            {
                observer.DeviceFound(bridge);
            }
        }
    }
}
