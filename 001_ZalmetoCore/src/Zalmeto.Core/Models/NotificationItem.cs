/*
 * Holds one notification entry for display: message, action text, sender, time, status and links
 * to a related item, cluster and trade line. Its Id and RelatedId are Guids, while RelatedCluster
 * and TradeLineId are strings.
 */
using Zalmeto.Core.Models;
using System;

namespace Zalmeto.Core.Models
{
    public class NotificationItem
    {
        public Guid Id { get; set; }
        public Guid RelatedId { get; set; }
        public string RelatedCluster { get; set; }
        public string Message { get; set; }
        public string ActionText { get; set; }
        public string UserId { get; set; }
        public string FullName { get; set; }
        public NotificationType Type { get; set; }
        public DateTime Time { get; set; }
        public NotificationItemStatus Status { get; set; }
        public String TradeLineId { get; set; }
        public NotificationAction NotificationAction { get; set; }
    }
}
