/*
 * Carries a single TradeLine through the messenger. It is set once in the constructor and read
 * through the TradeLine property.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class NewTradePopupMessage : MvxMessage
    {

        public NewTradePopupMessage(object sender, TradeLine line)
            : base(sender)
        {
            TradeLine = line;
        }

        public TradeLine TradeLine { get; private set; }
    }
}
