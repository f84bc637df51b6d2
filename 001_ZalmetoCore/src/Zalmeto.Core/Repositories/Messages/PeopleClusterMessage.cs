/*
 * Carries one Cluster and an optional string Seq through the messenger. Seq stays null when
 * omitted, and both are fixed at construction.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class PeopleClusterMessage : MvxMessage
    {

        public PeopleClusterMessage(object sender, Cluster cluster, string seq = null)
            : base(sender)
        {
            Cluster = cluster;
            Seq = seq;
        }

        public string Seq { get; private set; }

        public Cluster Cluster { get; private set; }
    }
}
