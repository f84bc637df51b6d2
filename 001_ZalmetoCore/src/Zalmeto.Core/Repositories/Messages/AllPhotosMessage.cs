/*
 * Carries a sequence of Photo objects from a sender to MvvmCross messenger subscribers. Photos has
 * a public setter, so a subscriber can replace it.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class AllPhotosMessage : MvxMessage
    {

        public IEnumerable<Photo> Photos { get; set; }

        public AllPhotosMessage(object sender, IEnumerable<Photo> photos)
            : base(sender)
        {
            Photos = photos;
        }
    }
}
