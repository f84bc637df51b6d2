/*
 * Messenger message with no payload, so subscribing to its type is the whole signal.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class CheckNotificationMessage : MvxMessage
    {
        public CheckNotificationMessage(object sender) : base (sender)
        {
            
        }
    }
}
