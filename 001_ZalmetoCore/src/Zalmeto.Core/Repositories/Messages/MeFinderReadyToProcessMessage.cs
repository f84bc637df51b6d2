/*
 * Carries a sequence of Contact objects and a sequence of Photo objects through the messenger.
 * Both have public setters and are stored without being enumerated.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class MeFinderReadyToProcessMessage : MvxMessage
    {

        public MeFinderReadyToProcessMessage(object sender, IEnumerable<Contact> contacts, IEnumerable<Photo> photos)
            : base(sender)
        {
            Contacts = contacts;
            Photos = photos;
        }

        public IEnumerable<Contact> Contacts { get; set; }
        public IEnumerable<Photo> Photos { get; set; }
    }
}
