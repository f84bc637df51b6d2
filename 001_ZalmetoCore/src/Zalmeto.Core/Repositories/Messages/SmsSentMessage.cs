/*
 * Signal with no payload, so subscribers react to its type alone.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class SmsSentMessage : MvxMessage
    {
        public SmsSentMessage(object sender)
            : base(sender)
        {
        }
    }
}
