/*
 * Trade line kinds; the last four names are aliases, so Completed equals Both (3) rather than
 * adding a value.
 */
namespace Zalmeto.Core.Models
{
    public enum TradeLineType
    {
        ServerSuggest,
        SetupByMe,
        SetupByOtherPeople,
        Both,
        Sent,
        Sended = Sent,
        Handled,
        WaitingForTrade,
        Completed = Both,
        Offer = SetupByMe,
        Request = ServerSuggest,
        Receive = SetupByOtherPeople
    }
}
