/*
 * A contract for reporting page entries, page actions and page views; actions and page views also
 * take one extra name-value parameter pair.
 */
namespace Zalmeto.Core.Plugins.Analytics
{
    public interface IAnalyticsService
    {
        void EnterPage(string page);
        void FirePageAction(string pageActionUrl);
        void FirePageAction(string pageActionUrl, string parmName, string parmValue);
        void SendPageviewAnalyticsRequest(string pageurl);
        void SendPageviewAnalyticsRequest(string pageurl, string parmName, string parmValue);
    }
}
