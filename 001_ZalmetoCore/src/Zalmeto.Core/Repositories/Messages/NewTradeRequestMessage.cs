/*
 * Messenger message that carries a count, assigned in the constructor and read-only afterwards.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class NewTradeRequestMessage : MvxMessage
    {
        public NewTradeRequestMessage(object sender, int count) : base(sender)
        {
            Count = count;
        }
        public int Count { get; private set; }
    }
}
