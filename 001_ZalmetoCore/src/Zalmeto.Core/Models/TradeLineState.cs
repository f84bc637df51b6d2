/*
 * Trade line states. CanTrade and Offer alias MatchFound (2), so Accept is 3, and Complete equals
 * Completed (7).
 */
namespace Zalmeto.Core.Models
{
    public enum TradeLineState
    {
        Processing,
        WaitForJoin,
        MatchFound,
        CanTrade = MatchFound,
        Offer = MatchFound,
        Accept,
        Sending,
        Sent,
        Uploading,
        Completed,
        Complete = Completed,
        Finished,
        Handled,
        Ignore,
        Close
    }
}
