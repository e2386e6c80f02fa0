/*
 * Shows a long or short alert with a message; each returns a bool.
 */
namespace BridgeApp.Service
{
    public interface INotificationService
    {
        bool LongAlert(string msg);

        bool ShortAlert(string msg);
    }
}
