/*
 * An enum with no named values; any TradeState is a cast number.
 */
namespace Zalmeto.Core.Models
{
    public enum TradeState
    {
    }
}
