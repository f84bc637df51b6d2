/*
 * Carries a collection of Trade objects through the MvvmCross messenger, fixed at construction
 * because Trades has a private setter.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class AllTradesMessage : MvxMessage
    {

        public AllTradesMessage(object sender, ICollection<Trade> trades)
            : base(sender)
        {
            Trades = trades;
        }

        public ICollection<Trade> Trades { get; private set; }
    }
}
