using BridgeApp.Resources.Values.Remotes;

namespace BridgeApp.BLE.IR
{
    static class RemoteStringExtension
    {
        /// <summary>
        /// Looks the key up in RemoteStrings; an unknown key is shown as it is.
        /// </summary>
        public static string GetRemoteString(this string key)
        {
            return RemoteStrings.ResourceManager.GetString(key) ?? key;
        }
    }
}
