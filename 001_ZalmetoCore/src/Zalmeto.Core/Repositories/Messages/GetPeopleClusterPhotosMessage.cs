/*
 * Carries a single Cluster through the MvvmCross messenger. Cluster is set only by the
 * constructor, and a null cluster is accepted.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class GetPeopleClusterPhotosMessage : MvxMessage
    {
        public GetPeopleClusterPhotosMessage(object sender, Cluster cluster)
            : base(sender)
        {
            Cluster = cluster;
        }

        public Cluster Cluster { get; private set; }
    }
}
