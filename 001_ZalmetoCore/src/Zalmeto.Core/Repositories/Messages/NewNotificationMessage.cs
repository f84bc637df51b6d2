/*
 * Messenger message that carries one NotificationItem, set in the constructor and read-only to
 * subscribers.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class NewNotificationMessage : MvxMessage
    {
        public NotificationItem Notification { get; private set; }

        public NewNotificationMessage(object sender, NotificationItem item) : base(sender)
        {
            Notification = item;
        }
    }
}
