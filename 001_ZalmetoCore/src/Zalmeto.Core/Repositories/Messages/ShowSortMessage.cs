/*
 * Messenger message with no data. Subscribers dispatch on its type alone.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class ShowSortMessage : MvxMessage
    {
        public ShowSortMessage(object sender) : base(sender)
        {
        }
    }
}
