/*
 * Carries a collection of ShareFriend items from the ZalmetoServiceCore plugin through the
 * messenger, under a property named Clusters. The collection is set only at construction.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;

namespace Zalmeto.Core.Repositories.Messages
{
    public class GetAllPeopleClusterRawMessage : MvxMessage
    {

        public GetAllPeopleClusterRawMessage(object sender, ICollection<ShareFriend> clusters)
            : base(sender)
        {
            Clusters = clusters;
        }

        public ICollection<ShareFriend> Clusters { get; private set; }
    }
}
