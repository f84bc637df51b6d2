/*
 * Messenger message that carries a photo sequence together with a cluster. The sequence is stored
 * as given, so a lazy query runs only when a subscriber enumerates it.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class GetAllPhotosForLinkedAlbumMessage : MvxMessage
    {
        public IEnumerable<Photo> Photos { get; private set; }
        public Cluster Cluster { get; private set; }

        public GetAllPhotosForLinkedAlbumMessage(object sender, IEnumerable<Photo> photos, Cluster cluster) : base(sender)
        {
            Photos = photos;
            Cluster = cluster;          
        }
    }
}
