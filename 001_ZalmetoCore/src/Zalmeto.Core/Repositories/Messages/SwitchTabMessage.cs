/*
 * Carries a tab index, a sub-tab index and an Edu flag through the messenger. Edu is false unless
 * the caller passes it, and the indexes are not range-checked.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class SwitchTabMessage : MvxMessage
    {


        public SwitchTabMessage(object sender, int index, int subIndex, bool edu = false)
            : base(sender)
        {
            TabIndex = index;
            SubTabIndex = subIndex;
            Edu = edu;
        }

        public int TabIndex { get; private set; }
        public int SubTabIndex { get; private set; }
        public bool Edu { get; private set; }
    }
}
