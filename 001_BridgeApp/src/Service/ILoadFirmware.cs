/*
 * Opens the firmware found at the given path as a Stream.
 */
using System.IO;

namespace BridgeApp.Service
{
    public interface ILoadFirmware
    {
        Stream loadFirmware(string path);
    }
}
