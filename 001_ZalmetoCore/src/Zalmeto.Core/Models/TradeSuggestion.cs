/*
 * Data record carrying a single email string for a trade suggestion.
 */
namespace Zalmeto.Core.Models
{
    public class TradeSuggestion
    {
        public string Email { get; set; }
    }
}
