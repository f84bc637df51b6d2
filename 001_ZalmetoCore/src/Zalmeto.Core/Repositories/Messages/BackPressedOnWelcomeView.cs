/*
 * Messenger message with no data. Subscribers react only to its type and sender.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class BackPressedOnWelcomeView : MvxMessage
    {
        public BackPressedOnWelcomeView(object sender) : base(sender)
        {
        }
    }
}
