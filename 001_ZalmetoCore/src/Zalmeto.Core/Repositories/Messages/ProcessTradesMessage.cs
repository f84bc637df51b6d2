/*
 * Messenger message with no payload. Subscribers act on its type alone.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class ProcessTradesMessage : MvxMessage
    {
        public ProcessTradesMessage(object sender) : base(sender)
        {
        }
    }
}
