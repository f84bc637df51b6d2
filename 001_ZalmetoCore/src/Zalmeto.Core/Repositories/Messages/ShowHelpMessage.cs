/*
 * Messenger message with no payload. Only its type and sender reach subscribers.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class ShowHelpMessage : MvxMessage
    {
        public ShowHelpMessage(object sender) : base(sender)
        {
        }
    }
}
