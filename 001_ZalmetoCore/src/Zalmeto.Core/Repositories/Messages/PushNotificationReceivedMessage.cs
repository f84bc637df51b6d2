/*
 * Messenger message that carries a notification id and an email string. Both are set in the
 * constructor and read-only afterwards, so each received notification needs a new message.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    /// <summary>
    /// Sent when a push notification is received.
    /// </summary>
    public class PushNotificationReceivedMessage : MvxMessage
    {
        public string NotificationId { get; private set; }
        public string Email { get; private set; }

        public PushNotificationReceivedMessage(object sender, string notificationId, string email) : base (sender)
        {
            NotificationId = notificationId;
            Email = email;
        }
    }
}
