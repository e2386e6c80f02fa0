/*
 * Describes the firmware server: FirmwareEntry mirrors one firmware version record as read through
 * Newtonsoft.Json, and FirmwareRestConstants holds the host, key, device identifiers and endpoint
 * templates. Callers fill a template's placeholders with string.Format before passing it to
 * getRestString.
 */
using BridgeApp.Model;
using Newtonsoft.Json;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using System.Net.Http;

namespace BridgeApp.Firmware.REST
{
    public class FirmwareEntry
    {
        public int firmware_id { get; set; }
        public string version { get; set; }
        public string device_id { get; set; }
        public string changelog { get; set; }
        public string infotext { get; set; }
        public string[] files { get; set; }
    }

    public static class FirmwareRestConstants { 

	    /// <summary>
	    /// Plain concatenation with no separator added, so every endpoint must begin with a slash;
	    /// for example getNewestForDevice formatted with device_id becomes the host, then
	    /// "/firmware/devices/", then that id.
	    /// </summary>
	    public static string getRestString(string endpoint) { return firmwareRestHost + endpoint; }

	    public static string firmwareRestHost 		= "https://firmware.vendor.example";
	    public static string apiKey			 		= "YOUR_API_KEY";
	    public static string device_id 		= "ESY-PEN";
	    public static string bt_app_id 		= "ESY-PEN-BT";
	    public static string getNewestForAllDevices = "/firmware/devices";
	    /// <summary>
	    /// Placeholders in these templates are ordered device id, then version, then file name.
	    /// </summary>
	    public static string getNewestForDevice	    = "/firmware/devices/{0}";
	    public static string getVersionsForDevice   = "/firmware/devices/{0}/versions";
	    public static string getVersionForDevice    = "/firmware/devices/{0}/versions/{1}";
	    public static string getFileForDeviceVersion= "/firmware/devices/{0}/versions/{1}/files/{2}";
	    public static string validateApiKey  		= "/firmware/apiKey/isValid";
    }
}
