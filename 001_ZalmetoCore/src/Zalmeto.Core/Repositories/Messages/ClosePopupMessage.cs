/*
 * Messenger message with no data. Subscribers act on its type alone.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class ClosePopupMessage : MvxMessage
    {

        public ClosePopupMessage(object sender) : base (sender)
        {
            
        }
    }
}
