/*
 * Messenger message with no payload. Subscribers react only to its type and sender.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class ToggleHamburgerMessage : MvxMessage
    {
        public ToggleHamburgerMessage(object sender) : base(sender)
        {

        }
    }
}
