/*
 * Messenger message with no payload, so subscribers react only to its type and sender.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class BackPressedOnContactsView : MvxMessage
    {
        public BackPressedOnContactsView(object sender) : base(sender)
        {
        }
    }
}
