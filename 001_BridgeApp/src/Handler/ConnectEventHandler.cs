/*
 * Handles the connection event from the BLE manager: once a bridge connects, it sends the phone's
 * local date and time, then asks the firmware manager whether newer firmware exists and, if so,
 * offers it in a modal dialog. The single handler registers itself with BLEManager when it is
 * constructed and reaches the UI only through the navigation listener passed to InitInstance.
 * Accepting the offer opens a progress popup that observes FirmwareManager while the update runs.
 * The shared showDisconnectAlert flag on BLEManager is cleared during the connect sequence and
 * during the update, and set again when each one finishes.
 */
using System;
using BridgeApp.Model;
using BridgeApp.Resources.Values;
using System.Threading.Tasks;
using BridgeApp.BLE;
using BridgeApp.Firmware;
using BridgeApp.View.Pages;
using BridgeApp.View.DialogPages;
using SkiaSharp;

namespace BridgeApp.Handler
{
    class ConnectEventHandler : BLEManager.BLEObserver
    {
        static ConnectEventHandler instance;

        IPageNavigation _navigationListener = null;

        public static ConnectEventHandler Instance
        {
            get
            {
                if (instance == null)
                    instance = new ConnectEventHandler();
                return instance;
            }
        }
        /// <summary>
        /// Replaces any existing instance, which stops observing, and the private constructor it
        /// chains to registers the new one as an observer. Call it before connections arrive so the dialogs have a
        /// navigation listener.
        /// </summary>
        public static ConnectEventHandler InitInstance(IPageNavigation navigation)
        {
            if (instance != null)
                BLEManager.GetInstance().RemoveObserver(instance);
            instance = new ConnectEventHandler(navigation);
            return instance;
        }

        ConnectEventHandler(IPageNavigation navigation) : this()
        {
            _navigationListener = navigation;
        }

        private ConnectEventHandler()
        {
            BLEManager.GetInstance().AddObserver(this);
        }

        public async void DeviceConnected(Bridge bridge)
        {
            BLEManager.GetInstance().showDisconnectAlert = false;

            await sendCurrentDateTime();

            var response = FirmwareUpdateCheckResponse.createFirmwareUpdateCheckResponse(false, null, null);
            if (response.newFirmwareAvailable)
            {
                var description = Strings.UPDATE_OTA_INFO;
                var currentVersion = response.currentVersion;
                var nextVersion = response.newVersion.version;
                var changelog = response.newVersion.changelog;
                await _navigationListener.DisplayModalDialog(
                            new FirmwareUpdateAlert(Strings.UPDATE_OTA_TITLE, description, changelog, currentVersion, nextVersion, UpdateSoftware));
            }
            else
            {
                response = await FirmwareManager.Instance.checkForNewFirmware();
                if (response.newFirmwareAvailable)
                {
                    var description = Strings.UPDATE_FIRMWARE_INFO;
                    var currentVersion = response.currentVersion;
                    var nextVersion = response.newVersion.version;
                    var changelog = response.newVersion.changelog;
                    await _navigationListener.DisplayModalDialog(
                                new FirmwareUpdateAlert(Strings.UPDATE_FIRMWARE_TITLE, description, changelog, currentVersion, nextVersion, UpdateFirmware));
                }
            }

            BLEManager.GetInstance().showDisconnectAlert = true;
        }

        public void DeviceDisconnected()
        {
        }

        public void DeviceFound(Bridge bridge)
        {
        }

        /// <summary>
        /// Uses DateTime.Now, the phone's local time. Any failure is swallowed so the firmware
        /// check in DeviceConnected still runs.
        /// </summary>
        private async Task sendCurrentDateTime()
        {
            var dateTime = DateTime.Now;
            try
            {
                await CommandManager.Instance.sendDate(dateTime);
            }
            catch (Exception)
            {
            }
        }

        private void UpdateFirmware()
        {
            BLEManager.GetInstance().showDisconnectAlert = false;
            var popupPage = new FirmwareUpdateProgressDialog(Strings.FirmwareUpdateProgressTitle, OnUpdatePopupClose);
            _navigationListener.DisplayModalDialog(popupPage);
            // The popup is added as an observer before the update starts so it receives progress
            // from the first report.
            FirmwareManager.Instance.AddObserver(popupPage);
            FirmwareManager.Instance.UpdateFirmware();
        }

        private void OnUpdatePopupClose()
        {
            // Runs when the progress popup closes. It returns to the previous page and turns back
            // on the disconnect alerts that UpdateFirmware turned off.
            Xamarin.Essentials.DeviceDisplay.KeepScreenOn = false;
            _navigationListener.OnNavigateBack(true);
            BLEManager.GetInstance().showDisconnectAlert = true;
        }

        private void UpdateSoftware()
        {
        }
    }
}
