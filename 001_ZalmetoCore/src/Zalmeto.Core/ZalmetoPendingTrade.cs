/*
 * Groups pending data under a cluster id: a list of device ids, a start and end date, and a list
 * of ZalmetoPending entries.
 */
using System;
using System.Collections.Generic;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class ZalmetoPendingTrade
    {
        private string _cluster_id;
        public string cluster_id
        {
            get { return _cluster_id; }
            set { _cluster_id = value; }
        }

        /// <summary>
        /// Unlike in ZalmetoPending, these lists start null. startDate and endDate default to
        /// DateTime.MinValue, and nothing checks that startDate comes before endDate.
        /// </summary>
        private List<string> _devideIds;
        public List<string> devideIds
        {
            get { return _devideIds; }
            set { _devideIds = value; }
        }

        private DateTime _startDate;
        public DateTime startDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        private DateTime _endDate;
        public DateTime endDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }

        private List<ZalmetoPending> _pendings;
        public List<ZalmetoPending> pendings
        {
            get { return _pendings; }
            set { _pendings = value; }
        }
    }
}
