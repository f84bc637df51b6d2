/*
 * Holds account usage figures: account age, session and connection totals, last activity, share
 * counts and campaign source. Every value is a string, so counts are neither parsed nor
 * range-checked here, and callers must convert them before doing arithmetic.
 */
namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class ZalmetoAnalytics
    {

        private string _account_age;
        public string account_age
        {
            get { return _account_age; }
            set { _account_age = value; }
        }

        private string _total_sessions;
        public string total_sessions
        {
            get { return _total_sessions; }
            set { _total_sessions = value; }
        }

        /// <summary>
        /// The field is named _total_last_activity but backs the last_activity property, so
        /// renaming one does not rename the other.
        /// </summary>
        private string _total_last_activity;
        public string last_activity
        {
            get { return _total_last_activity; }
            set { _total_last_activity = value; }
        }

        private string _total_connections;
        public string total_connections
        {
            get { return _total_connections; }
            set { _total_connections = value; }
        }

        private string _total_shares_sent;
        public string total_shares_sent
        {
            get { return _total_shares_sent; }
            set { _total_shares_sent = value; }
        }

        /// <summary>
        /// total_shares_sent_and_received is stored on its own rather than computed from
        /// total_shares_sent and total_shares_received, so the three values can disagree.
        /// </summary>
        private string _total_shares_sent_and_received;
        public string total_shares_sent_and_received
        {
            get { return _total_shares_sent_and_received; }
            set { _total_shares_sent_and_received = value; }
        }

        private string _total_shares_received;
        public string total_shares_received
        {
            get { return _total_shares_received; }
            set { _total_shares_received = value; }
        }

        private string _campaign_source;
        public string campaign_source
        {
            get { return _campaign_source; }
            set { _campaign_source = value; }
        }
    }
}
