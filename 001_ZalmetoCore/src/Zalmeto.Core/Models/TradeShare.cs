/*
 * Data record for a share: link, id, receive flag, sent photos and preview thumbnail strings.
 */
using System.Collections.Generic;

namespace Zalmeto.Core.Models
{
    public class TradeShare 
    {
        public TradeShare()
        {
            // Only the thumbnail list is created up front; SendedPhotos stays null until assigned.
            this.PreviewThumbnails = new List<string>();
        }

        public string ShareLink { get; set; }

        public string ShareId { get; set; }

        public bool IsReceive { get; set; }

        public List<Photo> SendedPhotos { get; set; }

        public List<string> PreviewThumbnails { get; set; }
    }
}
