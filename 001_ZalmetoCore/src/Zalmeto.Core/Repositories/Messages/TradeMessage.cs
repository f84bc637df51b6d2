/*
 * A messenger payload that carries a single Trade to subscribers. The property can be set only by
 * the constructor.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;
using Foundation = Cirrious.CrossCore.Core;

namespace Zalmeto.Core.Repositories.Messages
{
	public class TradeMessage : MvxMessage
	{

		public Trade Trade { get; private set; }

		public TradeMessage(object sender, Trade trade) : base(sender)
		{
			Trade = trade;
		}
}
}
