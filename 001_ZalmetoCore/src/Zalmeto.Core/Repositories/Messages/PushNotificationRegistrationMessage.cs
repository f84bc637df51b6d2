/*
 * Messenger message with no payload. Its type and sender are the whole signal.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class PushNotificationRegistrationMessage : MvxMessage
    {
        public PushNotificationRegistrationMessage(object sender) : base (sender)
        {
            
        }
    }
}
