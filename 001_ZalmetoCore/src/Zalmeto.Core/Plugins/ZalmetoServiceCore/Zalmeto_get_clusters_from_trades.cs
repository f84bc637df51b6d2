/*
 * Wraps a clusters list of ZalmetoTrade items, null until assigned.
 */
using System.Collections.Generic;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class ZalmetoClusters
    {
        public List<ZalmetoTrade> clusters { get; set; }
    }
}
