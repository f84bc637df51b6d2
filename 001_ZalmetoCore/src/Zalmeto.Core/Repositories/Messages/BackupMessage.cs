/*
 * Carries one BackupState value through the MvvmCross messenger, set only in the constructor.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class BackupMessage : MvxMessage
    {

        public BackupMessage(object sender,BackupState state)
            : base(sender)
        {
            State = state;
        }
        public BackupState State { get; private set; }
    }
}
