/*
 * Collects Bluetooth LE identifiers and settings for the pen and amplifier. It holds standard GATT
 * service and characteristic numbers, custom numbers for the device's communication service, OTA
 * UUIDs, protocol identifier bytes and programming-mode waits. Short numbers become full 128-bit
 * UUID strings through GetGattUUID, which uses the standard Bluetooth base UUID, or GetCustomUUID,
 * which uses the custom base.
 */
using System;

namespace BridgeApp.BLE
{
    public class BLEConstants
    {
        public static readonly byte[] VALUE_STUB = { 0x00, 0x00, 0x00, 0x00, 0x01, 0x01, 0x01, 0x01 };
        public static readonly byte CYCLIC_REDUNDANCY_CHECK = 0x00;

        /// <summary>
        /// This is the standard Serial Port Profile UUID, 0x1101 on the Bluetooth base, already
        /// written out in full.
        /// </summary>
        public const string RFCOMM_GENERIC = "00001101-0000-1000-8000-00805F9B34FB";

        // this is a template for custom uuids based on hardware specified unique IDs 0000 to FFFF
        private const string BASE_UUID   = "{0}-0000-1000-8000-00805F9B34FB";
        /// <summary>
        /// The {0} slot takes four hex digits, which complete the first group after the fixed 6270
        /// prefix.
        /// </summary>
        private const string CUSTOM_BASE_UUID = "6270{0}-795E-425A-9FF1-C16F8E199012";

        public const string OTA_DATA_IN = "302ac5cf-3efb-4646-89df-141bc3cd0548";
        public const string OTA_OUT = "fd8623e9-e153-4009-872d-18c62345525a";

        public const string BT_OTA_SERVICE = "1d14d6ee-fd63-4fa1-bfa4-8f47b42119f0";
        public const string BT_OTA_CONTROL = "f7bf3564-fb6d-4e53-88a4-5e37e0326063";
        public const string BT_OTA_DATA = "984227f3-34fc-4045-a5d0-2c581f81a153";

        public const byte TALMETO_PROTOCOL_IDENTIFIER = 0x69;
        public const byte SOLDALIO_PROTOCOL_IDENTIFIER = 0x6A;
        public const byte SLI_PROTOCOL_IDENTIFIER = 0x6B;

        public const uint DESCRIPTOR_NOTIFICATION = 0x2082;

        // GATT constants
        public const uint SERVICE_GENERIC_ACCESS = 0x1800;
        public const uint CHARACTERISTICS_DEVICE_NAME = 0x2A00;
        public const uint CHARACTERISTICS_APPEARANCE  = 0x2A01;

        public const uint SERVICE_BATTERY_SERVICE = 0x180F;
        public const uint CHARACTERISTICS_BATTERY_LEVEL = 0x2A19;

        public const uint SERVICE_DEVICE_INFORMATION = 0x180A;
        public const uint CHARACTERISTICS_SYSTEM_ID = 0x2A23;
        public const uint CHARACTERISTICS_MODEL_NUMBER = 0x2A24;
        public const uint CHARACTERISTICS_SERIAL_NUMBER = 0x2A25;
        public const uint CHARACTERISTICS_FIRMWARE_REVISION = 0x2A26;
        public const uint CHARACTERISTICS_HARDWARE_REVISION = 0x2A27;
        public const uint CHARACTERISTICS_SOFTWARE_REVISION = 0x2A28;
        public const uint CHARACTERISTICS_MANUFACTURER_NAME = 0x2A29;

        // custom UUIDs
        // communication service to the pen/amplifier
        public const uint SERVICE_SELDEREN_COM = 0x0000;
        public const uint CHARACTERISTICS_SELDEREN_INFO = 0x1003;
        public const uint CHARACTERISTICS_SELDEREN_INPUT = 0x1001;
        public const uint CHARACTERISTICS_SELDEREN_OUTPUT = 0x1002;

        public const int BLE_PROGRAMMING_MODE_WAIT_START = 1000;
        public const int BLE_PROGRAMMING_MODE_WAIT_COMMAND = 2000;
        public const int BLE_PROGRAMMING_MODE_WAIT_STOP = 20000;

        /// <summary>
        /// Pads to eight uppercase hex digits to fill the whole first group; for example 0x180F
        /// gives 0000180F-0000-1000-8000-00805F9B34FB.
        /// </summary>
        public static string GetGattUUID(uint definition)
        {
            string base16Number = definition.ToString("X8").Replace(" ", ""); //get rid of whitespace
            return string.Format(BASE_UUID, base16Number);
        }

        /// <summary>
        /// "X4" writes at least four hex digits, so inputs must stay within 0 to 0xFFFF. A larger
        /// value would make the first group longer than eight characters.
        /// </summary>
        public static string GetCustomUUID(uint definition)
        {   
            return string.Format(CUSTOM_BASE_UUID, definition.ToString("X4"));
        }
    }
}
