/*
 * Messenger message with no data beyond its sender, so subscribers dispatch only on its type.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class BackPressedOnMeFinderSetupView : MvxMessage
    {
        public BackPressedOnMeFinderSetupView(object sender) : base(sender)
        {
        }
    }
}
