/*
 * One share's id, link and thumbnail list; the list starts null until assigned.
 */
using System.Collections.Generic;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class ZalmetoShare
    {
        public string ShareId { get; set; }
        public string ShareLink { get; set; }
        public List<string> Thumbnails { get; set; }
    }
}
