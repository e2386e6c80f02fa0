/*
 * Holds the result of a firmware update check: whether newer firmware exists, the current version
 * string and the server entry for the newer version. Both constructors are private, so instances
 * come only from the static factory.
 */
namespace BridgeApp.Firmware
{
    public class FirmwareUpdateCheckResponse
    {
        public bool newFirmwareAvailable { get; set; }
        public string currentVersion { get; set; }
        public REST.FirmwareEntry newVersion { get; set; }
        private FirmwareUpdateCheckResponse(bool status = false) { newFirmwareAvailable = status; }
        private FirmwareUpdateCheckResponse(bool status, string currentVersion, REST.FirmwareEntry newVersion)
        {
            newFirmwareAvailable = status;
            this.currentVersion = currentVersion;
            this.newVersion = newVersion;
        }
        /// <summary>
        /// When status is true but either version argument is null, this returns null instead of a
        /// response; for example (true, "1.0", null) gives null. A false status always gives a
        /// negative response with both version fields left null.
        /// </summary>
        public static FirmwareUpdateCheckResponse createFirmwareUpdateCheckResponse(bool status, string currentVersion = null, REST.FirmwareEntry newVersion = null)
        {
            if (!status) { return new FirmwareUpdateCheckResponse(false); }
            if (currentVersion == null || newVersion == null) { return null;  }
            return new FirmwareUpdateCheckResponse(status, currentVersion, newVersion);
        }
    }
}
