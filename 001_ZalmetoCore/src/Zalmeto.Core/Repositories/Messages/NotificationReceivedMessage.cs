/*
 * Messenger message that carries a sequence of new notifications and a total supplied separately.
 * Nothing here ties that total to the sequence's length, so the two can differ.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class NotificationReceivedMessage : MvxMessage
    {
        public IEnumerable<Notification> NewNotifications { get; private set; }
        public int TotalNotifications { get; private set; }

        public NotificationReceivedMessage(object sender, IEnumerable<Notification> notifications, int totalNotifications) : base (sender)
        {
            NewNotifications = notifications;
            TotalNotifications = totalNotifications;
        }
    }
}
