/*
 * Wraps a comments list of ZalmetoPhotoComment items, null until assigned.
 */
using System.Collections.Generic;


namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class ZalmetoComments
    {
        public List<ZalmetoPhotoComment> comments { get; set; }
    }
}
