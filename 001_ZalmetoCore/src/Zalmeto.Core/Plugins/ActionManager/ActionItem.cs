/*
 * Describes a queued action of a given ActionType, and each factory call stamps it with a fresh
 * Guid. Trade items keep the share and store only the cluster Ids. Backup items wrap the photo
 * list in a new Share and leave Clusters null.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Zalmeto.Core.Plugins.ActionManager
{
    public class ActionItem
    {
        public Guid Id { get; set; }

        public ActionType Type { get; set; }
        
        public Models.Share Share { get; set; }

        public List<string> Clusters { get; set; }

        public static ActionItem CreateTradeItem(Models.Share share, IEnumerable<Models.Cluster> clusters)
        {
            return new ActionItem()
            {
                Type = ActionType.Trade,
                Id = Guid.NewGuid(),
                Share = share,
                Clusters = clusters.Select(c=>c.Id).ToList()
            };
        }

        public static ActionItem CreateUploadItem(List<Models.Photo> photos)
        {
            return new ActionItem()
            {
                Type = ActionType.Backup,
                Id = Guid.NewGuid(),
                Share = new Models.Share() { Photos = photos }
            };
        }
    }
}
