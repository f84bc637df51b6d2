/*
 * Messenger message with no payload. Only its type and sender reach subscribers.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class DeselectAllMessage : MvxMessage
    {
        public DeselectAllMessage(object sender) : base(sender)
        {
        }
    }
}
