/*
 * Messenger message with no data. Subscribers react only to its type.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class SelectAllMessage : MvxMessage
    {
        public SelectAllMessage(object sender) : base(sender)
        {
        }
    }
}
