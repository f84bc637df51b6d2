/*
 * Carries one Cluster and a sequence of Photo objects through the messenger, both set only at
 * construction. The sequence is stored without being enumerated.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class ListServerAlbumMessage : MvxMessage
    {

        public ListServerAlbumMessage(object sender, Cluster cluster, IEnumerable<Photo> photos )
            : base(sender)
        {
            Cluster = cluster;
            Photos = photos;
        }

        public Cluster Cluster { get; private set; }
        
        public IEnumerable<Photo> Photos { get; private set; }
    }
}
