/*
 * Declares the platform link operations: callback registration, scanning, connecting and
 * disconnecting, enable checks, and reads and command sends addressed by service and
 * characteristic identifiers. StartScan and Connect return no Bridge, so discovered and connected
 * bridges reach callers only through the callback given to SetCallback.
 */
using System.Threading.Tasks;
using System.Threading;

namespace BridgeApp.Service
{
    public interface IBLEService
    {
        void SetCallback(BLEServiceCallback callback);

        Task<bool> StartScan(CancellationToken token);

        Task<bool> ReconnectScan(string guid);

        void Connect(string uuid);

        void ConnectByAddress(string address);

        void Disconnect();

        bool BLEnabled();

        bool EnableBL();

        Task<bool> CheckIfCharacteristicAvailable(string service, string guid);

        Task<byte> ReadValue(string serviceUUID, string characteristicsUUID);

        Task<byte[]> ReadValues(string serviceUUID, string characteristicsUUID);
       
        Task<byte[]> SendBridgeCommand(string serviceUUID, string characteristicsUUID, byte[] code, byte protocolIdentifier);

        Task<byte[]> SendCustomBridgeCommand(string serviceUUID, string characteristicsUUID, byte[] code);

        /// <summary>
        /// The name says no checksum is added, and loop is 0 when callers omit it.
        /// </summary>
        Task<byte[]> SendCustomBridgeCommandNoCRC(string serviceUUID, string characteristicsUUID, byte[] code, int loop = 0);

        Task<byte[]> SendReadCommand(string serviceUUID, string characteristicsUUID, byte identifier);

        Task<byte[]> SendCharacteristicsValue(string serviceUUID, string characteristicsUUID, byte[] value);
    }
}
