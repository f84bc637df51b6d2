namespace Zalmeto.Core.Models
{
    public enum TradeLineType
    {
        ServerSuggest,
        SetupByMe,
        SetupByOtherPeople,
        Both,
        Offer,
        Request,
        Receive,
        Sent,
        Sended = Sent,
        Completed,
        Handled,
        WaitingForTrade
    }
}
