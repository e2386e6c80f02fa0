/*
 * Results of a key validation, numbered 1 to 5; 0 has no name.
 */
namespace BridgeApp.Firmware.REST
{
    public enum KeyValidationStates
    {
        success = 1,
        invalid = 2,
        rateLimit = 3,
        cleared = 4,
        error = 5
    }
}
