/*
 * Summarizes a trade by its first trade line's status message; needs one line.
 */
using Zalmeto.Core.Models;

namespace Zalmeto.UI.ViewModels
{
    public static  class TradeExtensions
    {
        public static string GenerateLatestMessage(this Trade trade)
        {
            return trade.TradeLines[0].GenerateMessage(trade);
        }
    }
}
