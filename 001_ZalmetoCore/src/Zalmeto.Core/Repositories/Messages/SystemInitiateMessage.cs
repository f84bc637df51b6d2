/*
 * Messenger message with no payload. Its type and sender are all it conveys.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class SystemInitiateMessage : MvxMessage
    {
        public SystemInitiateMessage(object sender) : base(sender)
        {
        }
    }
}
