/*
 * Messenger message that carries one contact id string, set at construction.
 */
using System;
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class OpenPeopleClusterMessage : MvxMessage
    {
        public string ContactId { get; private set; }

        public OpenPeopleClusterMessage(object sender, String contactId) : base(sender)
        {
            ContactId = contactId;      
        }
    }
}
