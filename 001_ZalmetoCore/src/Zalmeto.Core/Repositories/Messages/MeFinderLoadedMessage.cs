using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    /// <summary>
    /// Carries a sequence of Cluster objects through the messenger. The constructor parameter is
    /// named cluster but fills Clusters, which subscribers may reassign.
    /// </summary>
    public class MeFinderLoadedMessage : MvxMessage
    {

        public MeFinderLoadedMessage(object sender, IEnumerable<Cluster> cluster)
            : base(sender)
        {
            Clusters = cluster;
        }

        public IEnumerable<Cluster> Clusters { get; set; }
    }
}
