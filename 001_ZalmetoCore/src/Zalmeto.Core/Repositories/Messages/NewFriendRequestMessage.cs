using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class NewFriendRequestMessage : MvxMessage
    {
        /// <summary>
        /// Count is stored as passed; nothing checks that it is zero or more.
        /// </summary>
        public NewFriendRequestMessage(object sender, int count) : base(sender)
        {
            Count = count;
        }

        /// <summary>
        /// Total number of unseen friend requests called when system logins
        /// </summary>
        public int Count { get; private set; }
    }
}
