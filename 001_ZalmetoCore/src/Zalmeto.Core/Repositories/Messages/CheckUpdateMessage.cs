/*
 * Messenger message with no payload. Its type and sender are all that subscribers receive.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class CheckUpdateMessage : MvxMessage
    {
        public CheckUpdateMessage(object sender) : base (sender)
        {
        
        }
    }
}
