/*
 * Levels returned by IInputType.Mode: User, Advanced and Service.
 */
namespace BridgeApp.BLE.IR
{
    public enum Mode
    {            
        User,
        Advanced,
        Service
    }
}
