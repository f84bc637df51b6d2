namespace Zalmeto.Core.Models
{
    public enum TradeLineState
    {
        Processing,
        WaitForJoin,
        MatchFound,
        CanTrade,
        Offer,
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
