/*
 * Messenger message that carries a list of invite contacts. The list is stored by reference, and
 * its public setter lets any holder replace it.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;


namespace Zalmeto.Core.Repositories.Messages
{
    public class NewReceivedInviteMessage : MvxMessage
    {
        public List<InviteContact> NewFriendRequests { get; set; }

        public NewReceivedInviteMessage(object sender, List<InviteContact> newFriendRequest)
            : base(sender)
        {
            NewFriendRequests = newFriendRequest;
        }
    }
}
