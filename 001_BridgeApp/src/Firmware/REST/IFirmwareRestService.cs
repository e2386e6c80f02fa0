/*
 * Fetches a firmware entry for a device id: the newest one or a given version.
 */
using System.Threading.Tasks;

namespace BridgeApp.Firmware.REST
{
    interface IFirmwareRestService
    {
        Task<FirmwareEntry> getNewestFirmware(string device_id);
        Task<FirmwareEntry> getFirmwareFromVersion(string device_id, string version);
    }
}
