/*
 * Carries one Cluster, a list of its Photo objects and a string Seq through the messenger, and all
 * three are set only at construction. Seq is stored as given, with no check.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class GetPeopleClusterPhotos2Message : MvxMessage
    {
        public GetPeopleClusterPhotos2Message(object sender, Cluster cluster ,List<Photo> photos , string seq)
            : base(sender)
        {
            Cluster = cluster;
            Photos = photos;
            Seq = seq;
        }

        public Cluster Cluster { get; private set; }
        public List<Photo> Photos  { get; private set; }
        public string Seq { get; private set; }
    }
}
