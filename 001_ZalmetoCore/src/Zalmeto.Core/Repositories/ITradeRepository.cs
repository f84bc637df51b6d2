/*
 * Contract for trades: loading, saving, removing and reporting them, building collect and display
 * URLs for trade lines, and sending reminders. GetTradeSyncObject returns an object that callers
 * can lock on to coordinate their access to trades.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Logging;

namespace Zalmeto.Core.Repositories
{
    public interface ITradeRepository
    {

        Task<bool> SendReminderMessage(Contact contact, string message, string sample, int count);

        Task<ICollection<Trade>> GetAllTrades(bool reload = false);

        ICollection<Trade> FetchAllTrades();

        void SaveTrade(Trade trade, bool newTrade = false);

        string GetCollectUrl(TradeLine line);

        string GetDisplayUrl(TradeLine tradeLine);

        void RemoveTrade(Trade trade);

        ILogger GetLogger();

        void ReportTrade(Share share, bool isTrade, bool isRecommand = false, string clusterId = null, string serverId = null);

        Task SendReminderAsync(Contact contact, string message, string sample, int count, Trade trade);

        object GetTradeSyncObject();

        void CheckTradeNow();
    }
}
