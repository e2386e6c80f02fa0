/*
 * Receives firmware progress as a stage name and an integer.
 */
namespace BridgeApp.Firmware
{
    public interface FirmwareObserver
    {
        void UpdateStatus(string stage, int progress);
    }
}
