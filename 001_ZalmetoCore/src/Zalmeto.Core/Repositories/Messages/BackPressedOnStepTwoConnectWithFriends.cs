/*
 * Messenger message with no payload. Its type alone tells subscribers which back press happened.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class BackPressedOnStepTwoConnectWithFriends : MvxMessage
    {
        public BackPressedOnStepTwoConnectWithFriends(object sender) : base(sender)
        {
        }
    }
}
