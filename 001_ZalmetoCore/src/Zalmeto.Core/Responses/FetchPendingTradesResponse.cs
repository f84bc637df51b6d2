/*
 * Derives from Response and adds a result list of ZalmetoPendingTrade objects, which stays null
 * until assigned.
 */
using System.Collections.Generic;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class FetchPendingTradesResponse : Response
    {
        private List<ZalmetoPendingTrade> _result;
        public List<ZalmetoPendingTrade> result
        {
            get { return _result; }
            set { _result = value; }
        }
    }
}
