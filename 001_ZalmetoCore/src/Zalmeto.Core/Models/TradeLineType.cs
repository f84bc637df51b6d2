namespace Zalmeto.Core.Models
{
    public enum TradeLineType
    {
        ServerSuggest,
        SetupByMe,
        SetupByOtherPeople,
        Both,
        Offer = SetupByMe,
        Request = ServerSuggest,
        Receive = SetupByOtherPeople,
        Sent,
        Sended = Sent,
        Completed = Both,
        Handled,
        WaitingForTrade
    }
}
