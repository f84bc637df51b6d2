/*
 * Represents a notification, either built locally or copied from a ZalmetoNotification, and turns
 * its Extra JSON string into a typed payload. Data parses Extra on first read according to Type
 * and caches the result, unless a value was set directly.
 */
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Newtonsoft.Json;
using System;

namespace Zalmeto.Core.Models
{
    public class Notification
    {
        public Notification()
        { }

        public Notification(ZalmetoNotification n)
        {
            this.Id = n.id;
            this.Owner = n.owner;
            this.Status = n.status;
            this.Text = n.text;
            this.Type = n.type;
            this.Extra = n.extra;
            // Only notifications built from a ZalmetoNotification are marked Remote; the
            // parameterless constructor leaves it false.
            Remote = true;
        }

        public string Id { get; set; }
        public string Owner { get; set; }
        public string Type { get; set; }
        public string Text { get; set; }
        public ZalmetoNotificationStatus Status { get; set; }
        public bool Remote { get; set; }
        public string Extra { get; set; }

        object _data = null;
        public object Data
        {
            get
            {
                // A null result is not cached, so for an unknown type every read goes through
                // ParseExtra again. Once a payload is cached, later changes to Extra or Type do
                // not affect it.
                if (_data == null)
                {
                    _data = ParseExtra(Extra, Type);
                }
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        object ParseExtra(string extra, string type)
        {
            // Type picks the payload class: "invite" or "invite_accepted" gives
            // FriendRequestNotificationData, "new_trade" gives tradeNotificationData, and
            // "recommendation" gives RecommandationNotificationData. The match is exact and
            // case-sensitive.
            if (type == "new_trade")
                return JsonConvert.DeserializeObject<tradeNotificationData>(extra);
            else if (type == "invite_accepted" || type == "invite")
                return JsonConvert.DeserializeObject<FriendRequestNotificationData>(extra);
            else if (type == "recommendation")
                return JsonConvert.DeserializeObject<RecommandationNotificationData>(extra);
            return null;
        }
    }

    public class FriendRequestNotificationData
    {
        public string uid { get; set; }
        public string email { get; set; }
        public string fullname { get; set; }
    }

    public class RecommandationNotificationData
    {
        public string matchUid { get; set; }
        public string matchFullname { get; set; }

    }

    public class tradeNotificationData
    {
        public string uid { get; set; }
        public string email { get; set; }
        public string fullname { get; set; }
        public System.Collections.Generic.List<string> pids { get; set; }
        public string cluster_id { get; set; }
    }
}
