using System.Collections.Generic;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    /// <summary>
    /// A represention of who has an actual share instead of who has been sent a share.
    /// </summary>
    public class ZalmetoShares
    {
        private string _shareid;
        public string shareid
        {
            get { return _shareid; }
            set { _shareid = value; }
        }
        /// <summary>
        /// List of emails an actual complete share has been shared with
        /// </summary>
        private List<string> _shared_to;
        /// <summary>
        /// Null until set, and nothing stops the same email appearing in both shared_to and
        /// pending, or twice in one list.
        /// </summary>
        public List<string> shared_to
        {
            get { return _shared_to; }
            set { _shared_to = value; }
        }

        /// <summary>
        /// List of emails who have a pending share
        /// </summary>
        private List<string> _pending;
        public List<string> pending
        {
            get { return _pending; }
            set { _pending = value; }
        }
    }
}
