/*
 * Carries a single FullView flag through the messenger, set only in the constructor.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class SwitchFullViewMessage : MvxMessage
    {
        public SwitchFullViewMessage(object sender, bool isFullView)
            : base(sender)
        {
            FullView = isFullView;
        }

        public bool FullView { get; private set; }
    }
}
