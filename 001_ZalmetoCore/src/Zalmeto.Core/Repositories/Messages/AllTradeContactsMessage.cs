/*
 * Carries a list of Contact objects through the MvvmCross messenger. The list is set once in the
 * constructor and passed on as given.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class AllTradeContactsMessage : MvxMessage
    {

        public List<Contact> Contacts { get; private set; }

        public AllTradeContactsMessage(object sender, List<Contact> contacts)
            : base(sender)
        {
            Contacts = contacts;
        }
    }
}
