/*
 * Carries a collection of Cluster objects through the MvvmCross messenger. The collection
 * reference is stored as given and cannot be replaced afterwards.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class GetAllPeopleClusterMessage : MvxMessage
    {
        public GetAllPeopleClusterMessage(object sender, ICollection<Cluster> clusters)
            : base(sender)
        {
            Clusters = clusters;
        }

        public ICollection<Cluster> Clusters { get; private set; }
    }
}
