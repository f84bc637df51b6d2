/*
 * Carries a list of NotificationItem objects and a DateTime through the messenger. Both are set
 * only at construction and stored as given.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using System;
using System.Collections.Generic;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class NewTradesMessage : MvxMessage
    {

        public NewTradesMessage(object sender, List<NotificationItem> items ,  DateTime time)
            : base(sender)
        {
            Items = items;
            Time = time;
        }

        public List<NotificationItem> Items { get; private set; }
        public DateTime Time { get; private set; }
    }
}
