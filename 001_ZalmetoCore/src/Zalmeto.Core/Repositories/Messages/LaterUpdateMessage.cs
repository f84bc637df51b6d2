/*
 * Messenger message that carries one boolean, IsLaterUpdate, fixed at construction for subscribers
 * to read.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class LaterUpdateMessage : MvxMessage
    {
        public bool IsLaterUpdate { get; private set; }

        public LaterUpdateMessage(object sender, bool islaterupdate) : base(sender)
        {
            IsLaterUpdate = islaterupdate;
        }
    }
}
