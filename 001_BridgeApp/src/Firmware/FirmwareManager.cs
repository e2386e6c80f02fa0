/*
 * Checks a connected bridge's firmware against the newest release on a REST service and, when
 * asked, downloads the release file and flashes it over BLE. checkForNewFirmware reads the
 * installed revision over GATT and stores the newest entry in newestVersion, which UpdateFirmware
 * later needs, so the check must run first. A download-manager callback records the file path when
 * the download completes and calls updateBridgeControllerFirmware. That method parses the Intel
 * HEX file via loadFirmwareFile and sends a length command, a challenge, merged program blocks via
 * sendPayload and a completion command. Progress and errors reach registered observers, and
 * IsUpdating blocks a second concurrent run.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using BridgeApp.Firmware.REST;
using BridgeApp.BLE;

using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using System.IO;
using Xamarin.Forms;
using System.Linq;
using System.ComponentModel;
using BridgeApp.Service;

namespace BridgeApp.Firmware
{
    public class FirmwareManager
    {
        /// <summary>
        /// GATT characteristic UUIDs on the custom bridge service: commands are written to
        /// D2xxTransparent, and the bridge's reply is read back from D2xxOut after a short delay.
        /// </summary>
        private const string D2xxTransparent = "302ac5cf-3efb-4646-89df-141bc3cd0548";
        private const string D2xxOut = "fd8623e9-e153-4009-872d-18c62345525a";

        private static FirmwareManager instance;
        /// <summary>
        /// Created lazily on first access; the constructor is private, so all callers share this
        /// one instance with its observers and update state.
        /// </summary>
        public static FirmwareManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FirmwareManager();
                }
                return instance;
            }
        }
        /// <summary>
        /// Receives every status update; AddObserver allows duplicates, so an observer added twice
        /// is notified twice.
        /// </summary>
        private List<FirmwareObserver> observer = new List<FirmwareObserver>();


        /// <summary>
        /// Last values read from the device; a read that returns null leaves the previous value in
        /// place.
        /// </summary>
        private string HardwareVersion { get; set; } = "";
        private string SMTFirmwareVersion { get; set; } = "";
        private string BluetoothSoftwareVersion { get; set; } = "";



        private IFirmwareRestService restService = FirmwareRestService.Instance;

        private string firmwareFileURI = "";

        /// <summary>
        /// installedVersion is only ever checked for null; newestVersion is set by
        /// checkForNewFirmware and dereferenced by downloadNewFirmware.
        /// </summary>
        BridgeApp.Firmware.REST.FirmwareEntry installedVersion;
        BridgeApp.Firmware.REST.FirmwareEntry newestVersion;

        private FirmwareManager()
        {
            ble = BLEManager.GetInstance();
            installedVersion = new FirmwareEntry();
        }


        /// <summary>
        /// Decodes the firmware revision as UTF-8 and strips NUL padding so CompareVersions can
        /// split it. The finally block also runs when ReadValues throws: the still-empty array then
        /// sets the cached value to "" before the exception continues to the caller.
        /// </summary>
        public async Task<string> getSMTFirmwareVersion()
        {
            var smtFirmware = new byte[0];
            try
            {
                smtFirmware = await ble.ReadValues(BLEConstants.GetGattUUID(BLEConstants.SERVICE_DEVICE_INFORMATION), BLEConstants.GetGattUUID(BLEConstants.CHARACTERISTICS_FIRMWARE_REVISION));
            }
            finally
            {
                if (smtFirmware != null && installedVersion != null)
                {
                    string s = Encoding.UTF8.GetString(smtFirmware, 0, smtFirmware.Length);
                    s = s.Replace("\0", "");
                    SMTFirmwareVersion = s;
                }
            }
            return SMTFirmwareVersion;
        }
        /// <summary>
        /// Same read pattern as the firmware revision, but NUL characters are kept in the decoded
        /// text.
        /// </summary>
        public async Task<string> getHardwareVersion()
        {
            var hardwareVersion = new byte[0];
            try
            {
                hardwareVersion = await ble.ReadValues(BLEConstants.GetGattUUID(BLEConstants.SERVICE_DEVICE_INFORMATION), BLEConstants.GetGattUUID(BLEConstants.CHARACTERISTICS_HARDWARE_REVISION));
            }
            finally
            {
                if (hardwareVersion != null)
                {
                    this.HardwareVersion = Encoding.UTF8.GetString(hardwareVersion, 0, hardwareVersion.Length);
                }
            }
            return this.HardwareVersion;
        }
        /// <summary>
        /// Reads the software revision; as with the other reads, a thrown read still runs the
        /// finally block with the empty array.
        /// </summary>
        public async Task<string> getBluetoothSoftwareVersion()
        {
            var bluetoothVersion = new byte[0];
            try
            {
                bluetoothVersion = await ble.ReadValues(BLEConstants.GetGattUUID(BLEConstants.SERVICE_DEVICE_INFORMATION), BLEConstants.GetGattUUID(BLEConstants.CHARACTERISTICS_SOFTWARE_REVISION));
            }
            finally
            {
                if (bluetoothVersion != null)
                {
                    this.BluetoothSoftwareVersion = Encoding.UTF8.GetString(bluetoothVersion, 0, bluetoothVersion.Length);
                }
            }
            return this.BluetoothSoftwareVersion;
        }



        private DateTime PayloadStartTime { get; set; }
        /// <summary>
        /// Set by UpdateFirmware and cleared on download failure, flashing errors and completion;
        /// while true, further UpdateFirmware calls do nothing.
        /// </summary>
        public bool IsUpdating { get; private set; }

        public void AddObserver(FirmwareObserver obs)
        {
            observer.Add(obs);
        }
        /// <summary>
        /// Remove drops only the first matching entry, so one call undoes one AddObserver.
        /// </summary>
        public void RemoveObserver(FirmwareObserver obs)
        {
            if(this.observer.Contains(obs))
            {
                observer.Remove(obs);
            }
        }



        /// <summary>
        /// Reports an update only when the installed revision compares strictly lower than the
        /// newest entry's version. A failing BLE read propagates from the awaited call at the top.
        /// A comparison that throws is caught and reported as no update, for example
        /// Convert.ToInt32 on a non-numeric segment or on an empty revision string.
        /// </summary>
        public async Task<FirmwareUpdateCheckResponse> checkForNewFirmware()
        {
            newestVersion = await this.restService.getNewestFirmware(FirmwareRestConstants.device_id);
            await getSMTFirmwareVersion();
            try
            {
                if (newestVersion != null && installedVersion != null && CompareVersions(SMTFirmwareVersion, newestVersion.version) == -1)
                {
                    return FirmwareUpdateCheckResponse.createFirmwareUpdateCheckResponse(true, SMTFirmwareVersion, newestVersion);
                }
                return FirmwareUpdateCheckResponse.createFirmwareUpdateCheckResponse(false, null, null);
            }
            catch
            {
                return FirmwareUpdateCheckResponse.createFirmwareUpdateCheckResponse(false, null, null);
            }
        }

        /// <summary>
        /// Compares dot-separated versions segment by segment and stops at the first difference,
        /// returning -1, 0 or 1. Example: "1.2.3" against "1.10" gives -1 at the second segment
        /// because 2 &lt; 10 numerically. "1.2" against "1.2.0" gives -1 because the shorter
        /// version runs out first.
        /// </summary>
        public static int CompareVersions(string v1, string v2)
        {
            var split1 = v1.Split('.');
            var split2 = v2.Split('.');
            int ret = 0;
            for (int i = 0; i < split1.Length || i < split2.Length; i++)
            {
                if (i < (split1.Length) && i < split2.Length)
                {
                    // A segment "F" ranks above any numeric segment: "F" against "7" gives 1, "7"
                    // against "F" gives -1, and two "F"s are equal.
                    if (split1[i] == "F" || split2[i] == "F")
                    {
                        ret = -1;
                        if (split1[i] == "F")
                        {
                            if (split2[i] == "F")
                            {
                                ret = 0;
                            }
                            else
                            {
                                ret = 1;
                            }
                        }
                    }
                    else
                    {
                        // Segments other than "F" must parse as integers; anything else makes
                        // Convert.ToInt32 throw FormatException.
                        if (Convert.ToInt32(split1[i]) < Convert.ToInt32(split2[i]))
                        {
                            ret = -1;
                        }
                        else if (Convert.ToInt32(split1[i]) > Convert.ToInt32(split2[i]))
                        {
                            ret = 1;
                        }
                        else
                        {
                            ret = 0;
                        }
                    }
                }
                else
                {
                    // One version ran out of segments while all earlier segments matched, so the
                    // shorter one counts as lower.
                    if (i >= split1.Length)
                    {
                        ret = -1;
                    }
                    else
                    {
                        ret = 1;
                    }
                }
                if (ret != 0)
                {
                    break;
                }
            }
            return ret;
        }
        






        /// <summary>
        /// Status Values:
        /// Value    | GOOD STATUS               | BAD STATUS
        /// 0-20     | Downloading Firmware file |
        /// 21-100   | SMT Update                |
        /// 101      | Completed                 |
        /// 103, 200 |                           | SMT Update ERROR
        /// </summary>
        public async void UpdateFirmware()
        {
            // Only the download starts here; flashing continues from the download completion
            // callback, so this returns before the update finishes.
            if (!IsUpdating)
            {
                this.IsUpdating = true;
                downloadNewFirmware();
            }
        }

        private void UpdateObserver(string stage, int progress)
        {
            foreach (var obs in this.observer)
            {
                obs.UpdateStatus(stage, progress);
            }
        }


        /// <summary>
        /// Kept in a field so a later run can unsubscribe the previous handler first; otherwise
        /// each run would add another handler, and new items would get one subscription per handler
        /// and start flashing more than once.
        /// </summary>
        private System.Collections.Specialized.NotifyCollectionChangedEventHandler downloadAdded;

        protected void downloadNewFirmware()
        {
            var downloadManager = CrossDownloadManager.Current;

            // Maps Status changes of a download item to update steps. Completion stores the local
            // path, reports 10 and starts flashing; failure reports 103 and clears IsUpdating.
            // Other states are ignored.
            var itemStatusChanged = new Action<IDownloadFile, string>((file, methodName) =>
            {
                if (methodName == "Status")
                    switch (file.Status)
                    {
                        case DownloadFileStatus.RUNNING:
                            break;
                        case DownloadFileStatus.COMPLETED:
                            this.firmwareFileURI = file.DestinationPathName;
                            this.UpdateObserver("STAGE_DOWNLOADING", 10);
                            updateBridgeControllerFirmware();

                            break;
                        case DownloadFileStatus.FAILED:
                            this.IsUpdating = false;
                            this.UpdateObserver("FLASHING_ERROR", 103);
                            break;
                        case DownloadFileStatus.INITIALIZED:
                            break;
                        case DownloadFileStatus.PAUSED:
                            break;
                        case DownloadFileStatus.PENDING:
                            break;
                    }
            });

            downloadManager.CollectionChanged -= downloadAdded;
            downloadAdded = (sender, e) =>
            {
                // Every download added to the manager gets a PropertyChanged subscription that
                // forwards the changed property name to itemStatusChanged.
                if (e.NewItems != null)
                    foreach (IDownloadFile newItem in e.NewItems)
                        newItem.PropertyChanged += (sender2, e2) => itemStatusChanged((IDownloadFile)sender2, e2.PropertyName);
            };
            downloadManager.CollectionChanged += downloadAdded;


            // The download URL is filled from the newest entry's device id, its version and its
            // first file name, and the request carries the apiKey header.
            string uri = FirmwareRestConstants.getRestString(FirmwareRestConstants.getFileForDeviceVersion);
            uri = string.Format(uri, newestVersion.device_id, newestVersion.version, newestVersion.files[0]);
            var downloadFile = downloadManager.CreateDownloadFile(uri,
                                                            new Dictionary<string, string> { { "apiKey", FirmwareRestConstants.apiKey } });
            downloadManager.Start(downloadFile, true);
        }




        /// <summary>
        /// Flashes the parsed HEX data as a fixed command sequence, each write to D2xxTransparent
        /// answered on D2xxOut after a 100 ms wait. 0x10 announces the total data length, 0x12
        /// sends the challenge, 0x14 frames carry the program blocks and 0x40 ends the session.
        /// Progress goes 12, 15, then 20 to 100 across the lines, and 101 at the end.
        /// </summary>
        protected async void updateBridgeControllerFirmware()
        {
            var firmwarelines = this.loadFirmwareFile();

            // Sum of data bytes over all data records; this total is announced to the bridge
            // before any block is sent.
            int lenght = 0;
            foreach (var firmwareline in firmwarelines)
            {
                lenght += firmwareline.data.Length;
            }

            ble = BLEManager.GetInstance();
            service = BLEConstants.GetCustomUUID(BLEConstants.SERVICE_SELDEREN_COM);

            //BLE Custom Bridge FLASHING Command "0x10"
            byte[] data = new byte[5];
            // Frame: byte 0 is the command and bytes 1–4 the length, most significant byte first.
            // An int gives 4 bytes, so padLength is 0, and reversing little-endian bytes yields
            // big-endian order; e.g. 1000 becomes 00 00 03 E8.
            data[0] = 0x10;

            byte[] firmwareLength = BitConverter.GetBytes(lenght);
            int padLength = 4 - firmwareLength.Length;
            Array.Reverse(firmwareLength);
            Array.Copy(firmwareLength, 0, data, 1 + padLength, firmwareLength.Length);

            await this.ble.SendCustomBridgeCommand(service, D2xxTransparent, data);

            //Wait for Bridge to write into Characteristic
            await Task.Delay(100);
            byte[] answer = new byte[0];
            answer = await this.ble.ReadValues(service, D2xxOut);

            byte[] challenge = new byte[] { 1, 3, 4, 5, 6, 7, 8, 9 };

            // A missing or empty reply to the length command aborts with error 103 before any
            // program data is written.
            if (answer != null && answer.Length != 0)
            {
                this.UpdateObserver("STAGE_FLASHING", 12);
            }
            else
            {
                this.UpdateObserver("FLASHING_ERROR", 103);
                this.IsUpdating = false;
                return;
            }

            await Task.Delay(100);

            //BLE Bridge FLASHING CHALLANGE Command "0x12"
            data = new byte[10];
            // Byte 1 holds the body length 8, and bytes 2–9 hold the challenge body.
            data[0] = 0x12;
            data[1] = 0x08;
            byte[] challange = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            Array.Copy(challange, 0, data, 2, challenge.Length);

            await this.ble.SendCustomBridgeCommandNoCRC(service, D2xxTransparent, data);

            //Wait for Bridge to write into Characteristic
            await Task.Delay(100);
            answer = await this.ble.ReadValues(service, D2xxOut);

            // Only a non-empty reply advances progress to 15; the update continues either way.
            if (answer != null && answer.Length != 0)
            {
                this.UpdateObserver("STAGE_FLASHING", 15);
            }



            //Delay that avoids a race condition
            await Task.Delay(5000);


            //BLE Bridge FLASHING PROGRAM Command "0x14"
            byte[] payload = new byte[64];
            // Consecutive data records are merged into one block of at most 32 bytes while each
            // next record starts exactly where the block ends; payloadAdress holds the block's
            // start address.
            byte[] payloadAdress = new byte[4];
            int payloadLength = 0;

            float prog = 0;
            // Each non-null line adds 80 / count to prog, so reported progress climbs from 20 to
            // 100; e.g. 400 lines add 0.2 per line.
            float step = 80f / firmwarelines.Count;

            PayloadStartTime = DateTime.Now;

            foreach (var firmware in firmwarelines)
            {
                if (firmware != null)
                {
                    prog += step;
                    this.UpdateObserver("STAGE_FLASHING", 20 + (int)(Math.Round(prog)));
                    // Example: 16-byte records at 0x08001000 and 0x08001010 join into one 32-byte
                    // block at 0x08001000. A third record at 0x08001020 would exceed 32 bytes, so
                    // the block is sent and the third record starts a new one. A gap in addresses
                    // also forces a send.
                    if (payloadLength + firmware.data.Length <= 32 && (payloadLength == 0 || AdressOf(firmware.adress) == AdressOf(payloadAdress) + payloadLength))
                    {
                        if (payloadLength == 0)
                        {
                            Array.Copy(firmware.adress, 0, payloadAdress, 0, firmware.adress.Length);
                        }
                        Array.Copy(firmware.data, 0, payload, payloadLength, firmware.data.Length);
                        payloadLength += firmware.data.Length;
                    }
                    else
                    {
                        /////Send Fully payload without last extra line
                        //start send Function:
                        if (await this.sendPayload(payload, payloadLength, payloadAdress) == false)
                        {
                            this.UpdateObserver("FLASHING_ERROR", 200);
                            this.IsUpdating = false;
                            return;
                        }
                        //cleanup send function
                        payloadAdress = firmware.adress;
                        Array.Clear(payload, 0, 64);
                        Array.Copy(firmware.data, 0, payload, 0, firmware.data.Length);
                        payloadLength = firmware.data.Length;
                    }
                }
            }
            //Send rest that did not fill up the payload alone
            if (payloadLength > 0)
            {
                // The last block is sent after the loop because no following record triggered it.
                // A failure here reports 103, while failures inside the loop report 200.
                if (await this.sendPayload(payload, payloadLength, payloadAdress) == false)
                {
                    this.UpdateObserver("FLASHING_ERROR", 103);
                    this.IsUpdating = false;
                    return;
                }
            }



            //BLE Bridge FLASHING COMPLETE Command "0x40"
            data = new byte[5];
            // Completion frame: the command byte, then the 32-bit blockcrc32 value in big-endian
            // order in bytes 1–4.
            data[0] = 0x40;

            int blockcrc32 = 100;
            byte[] blockcrc32Bytes = BitConverter.GetBytes(blockcrc32);
            Array.Reverse(blockcrc32Bytes);
            Array.Copy(blockcrc32Bytes, 0, data, 1, blockcrc32Bytes.Length);

            // A throw from the completion write reports error 200 and ends the update.
            try
            {
                await this.ble.SendCustomBridgeCommand(service, D2xxTransparent, data);
            }
            catch (Exception e)
            {
                this.UpdateObserver("FLASHING_ERROR", 200);
                this.IsUpdating = false;
                return;
            }
            this.UpdateObserver("STAGE_FLASHING", 100);

            //Wait for Bridge to write into Characteristic
            await Task.Delay(100);

            // The reply is read without being inspected; reaching this point reports 101 and
            // clears IsUpdating.
            answer = null;
            answer = await this.ble.ReadValues(service, D2xxOut);

            this.UpdateObserver("STAGE_FLASHING", 101);
            this.IsUpdating = false;
        }


        /**
        * returns true if the answer from the Bridge is correct
        **/
        private async Task<bool> sendPayload(byte[] payload, int payloadLength, byte[] payloadAdress, int loop = 0)
        {
            // Program frame: byte 0 is 0x14, byte 1 is the body length (data + 4 address + 4
            // checksum bytes), bytes 2–5 the address, 6–9 the CRC32_MPEG2 result in BitConverter
            // order, then the data. Example: a 32-byte block gives a 42-byte frame with byte 1 =
            // 40.
            byte[] data = new byte[10 + payloadLength];
            data[0] = 0x14;
            data[1] = (byte)((payloadLength) + 4 + 4);
            byte[] restInCase = new byte[payloadLength];
            Array.Copy(payload, 0, restInCase, 0, payloadLength);
            byte[] poylaodcrc32bytes = BitConverter.GetBytes(CRC32_MPEG2.CRC32Bytes(restInCase));

            // The address array is reversed in place only on the first attempt; retries get the
            // same, already reversed array, and reversing again would restore the original order.
            if (loop == 0)
            {
                Array.Reverse(payloadAdress);
            }

            Array.Copy(payloadAdress, 0, data, 2, payloadAdress.Length);
            Array.Copy(poylaodcrc32bytes, 0, data, 6, poylaodcrc32bytes.Length);
            Array.Copy(payload, 0, data, 10, payloadLength);

            await this.ble.SendCustomBridgeCommandNoCRC(service, D2xxTransparent, data);

            //Wait for Bridge to write into Characteristic
            await Task.Delay(100);

            byte[] answer = null;
            answer = await this.ble.ReadValues(service, D2xxOut);

            // Success is a reply whose third byte is 0x11.
            if (answer != null && answer.Length != 0 && answer[2] == 0x11)
            {
                return true;
            }

            //once loooped 20 times that file stops this could lead to problems
            if (loop >= 20)
            {
                return false;
            }
            return await this.sendPayload(payload, payloadLength, payloadAdress, (loop + 1));
        }




        /// <summary>
        /// Reads four bytes as a big-endian address; e.g. 08 00 12 34 gives 0x08001234. Used to
        /// test whether a record continues the current block.
        /// </summary>
        private static long AdressOf(byte[] adress)
        {
            return (long)adress[0] << 24 | (long)adress[1] << 16 | (long)adress[2] << 8 | adress[3];
        }

        /// <summary>
        /// service is only set at the start of updateBridgeControllerFirmware, so sendPayload
        /// relies on that method having run first.
        /// </summary>
        BridgeApp.BLE.BLEManager ble;
        string service;

        /// <summary>
        /// Parses the downloaded file as Intel HEX, opened through the platform ILoadFirmware
        /// service from the path saved when the download completed. Fields sit at fixed offsets:
        /// record length at 1–2, address at 3–6, type at 7–8, data from 9. Reading stops at the EOF
        /// record or at the end of the stream.
        /// </summary>
        protected List<FirmwareLine> loadFirmwareFile()
        {
            List<FirmwareLine> firmwarelines = new List<FirmwareLine>();

            ILoadFirmware firmwareLoader = Xamarin.Forms.DependencyService.Get<ILoadFirmware>();
            using (StreamReader reader = new StreamReader(firmwareLoader.loadFirmware(firmwareFileURI)))
            {
                string extAdress = "0000";
                bool end = false;
                while (!reader.EndOfStream && !end)
                {
                    string line = reader.ReadLine();
                    // Every line must have at least 9 characters, or Substring throws.
                    string recordType = line.Substring(7, 2);
                    switch (recordType)
                    {
                        case "00":
                            // The byte count times two gives the number of hex characters; e.g.
                            // 0x10 means 16 bytes and 32 characters.
                            int linelength = Int32.Parse(line.Substring(1, 2), System.Globalization.NumberStyles.HexNumber) * 2;
                            // The upper 16 bits come from the last extended linear address record;
                            // e.g. "0800" plus "1234" gives the bytes 08 00 12 34.
                            string adressString = extAdress + line.Substring(3, 4);
                            string dataString = line.Substring(9, linelength);

                            var lin = new FirmwareLine();
                            lin.adress = Enumerable.Range(0, adressString.Length / 2).Select(x => Convert.ToByte(adressString.Substring(x * 2, 2), 16)).ToArray();
                            lin.data = Enumerable.Range(0, dataString.Length / 2).Select(x => Convert.ToByte(dataString.Substring(x * 2, 2), 16)).ToArray();

                            firmwarelines.Add(lin);
                            break;
                        case "04": //Record Type Extended Linear Address
                            // Sets the upper address half for all following data records until the
                            // next 04 record.
                            extAdress = line.Substring(9, 4);
                            break;
                        case "01": //Record Type EOF
                            end = true;
                            break;
                        // Other record types are skipped.
                        default:
                            break;
                    }
                }
            }
            return firmwarelines;
        }
    }
}
