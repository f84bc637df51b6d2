/*
 * A narrower contract holding only the page-view request, with the same signature as
 * IAnalyticsService's.
 */
namespace Zalmeto.Core.Plugins.Analytics
{
    public interface IGaAnalyticsService
    {
        void SendPageviewAnalyticsRequest(string pageurl);
    }
}
