/*
 * Signal with no payload, published through the MvvmCross messenger, so subscribers react to its
 * type alone.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class StartMeFinderTrainingMessage : MvxMessage
    {
        public StartMeFinderTrainingMessage(object sender)
            : base(sender)
        {
        }
    }
}
