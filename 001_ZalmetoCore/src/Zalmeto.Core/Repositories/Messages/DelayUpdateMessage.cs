/*
 * Messenger message that carries one boolean delay flag, fixed at construction and read-only to
 * subscribers.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class DelayUpdateMessage : MvxMessage
    {
        public bool DelayFlag { get; private set; }

        public DelayUpdateMessage(object sender, bool delayFlag) : base(sender)
        {
            DelayFlag = delayFlag;
        }
    }
}
