/*
 * Messenger message that carries a contact list. Its setter is public, so any holder can replace
 * the list after the message is built.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;


namespace Zalmeto.Core.Repositories.Messages
{
    public class NewContactMessage : MvxMessage
    {
        public List<Contact> Contacts { get; set; }

        public NewContactMessage(object sender, List<Contact> contacts) : base(sender)
        {
            Contacts = contacts;      
        }
    }
}
