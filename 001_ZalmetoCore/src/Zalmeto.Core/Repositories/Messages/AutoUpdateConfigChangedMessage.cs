/*
 * Messenger message for an auto-update setting change. Its single boolean, named AutoBackup, is
 * fixed at construction.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class AutoUpdateConfigChangedMessage : MvxMessage
    {
        public bool AutoBackup { get; private set; }

        public AutoUpdateConfigChangedMessage(object sender, bool autoBackup) : base(sender)
        {
            AutoBackup = autoBackup;
        }
    }
}
