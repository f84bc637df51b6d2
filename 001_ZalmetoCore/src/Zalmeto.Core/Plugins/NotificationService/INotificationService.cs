/*
 * Declares showing a titled notification with an optional icon and two untyped extra arguments,
 * and showing or closing a message.
 */
namespace Zalmeto.Core.Plugins.NotificationService
{
    public interface INotificationService
    {
        void ShowNotification(string title, string message, object icon = null, object arg1 = null, object arg2 = null);
        void ShowMessage(string message);
        void CloseMessage();
    }
}
