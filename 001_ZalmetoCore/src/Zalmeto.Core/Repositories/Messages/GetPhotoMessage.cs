/*
 * Carries a collection of Photo objects and an optional string Id through the messenger. Id stays
 * null when the caller omits it.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class GetPhotoMessage : MvxMessage
    {

        public GetPhotoMessage(object sender, ICollection<Photo> photos, string id=null)
            : base(sender)
        {
            Photos = photos;
            Id = id;
        }

        public ICollection<Photo> Photos { get; private set; }
        public string Id { get; private set; }
    }
}
