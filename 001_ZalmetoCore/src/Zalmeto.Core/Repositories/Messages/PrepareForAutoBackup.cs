/*
 * Carries a bool IsPreparing flag through the MvvmCross messenger, set only in the constructor.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class PrepareForAutoBackup : MvxMessage
    {


        public PrepareForAutoBackup(object sender, InitClusterStage stage , bool isPreparing)
            : base(sender)
        {
            IsPreparing = isPreparing;
        }

        public bool IsPreparing { get; private set; }

    }
}
