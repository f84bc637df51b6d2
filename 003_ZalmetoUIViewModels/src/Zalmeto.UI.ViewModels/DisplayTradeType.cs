/*
 * Names the two trade display modes: trades or people.
 */
namespace Zalmeto.UI.ViewModels
{
    public enum DisplayTradeType
    {
        Trade, People
    }
}
