/*
 * Carries an InitClusterStage value and a photo total through the messenger. TotalPhoto defaults
 * to 0 when the caller leaves it out.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class InitClusterProgressMessage : MvxMessage
    {

        public InitClusterProgressMessage(object sender, InitClusterStage stage ,int totalPhoto =0)
            : base(sender)
        {
            Stage = stage;
            TotalPhoto = totalPhoto;
        }

        public InitClusterStage Stage { get; private set; }

        public int TotalPhoto { get; private set; }

    }
}
