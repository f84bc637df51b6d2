/*
 * Messenger message with no payload. Its type alone tells subscribers which back press happened.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class BackPressedOnMeFinderSetupStepTwoView : MvxMessage
    {
        public BackPressedOnMeFinderSetupStepTwoView(object sender) : base(sender)
        {
        }
    }
}
