/*
 * Describes a person under a cluster title: name, email, count, matched contact and update time,
 * plus a ZalmetoShare list that starts null.
 */
using System.Collections.Generic;
using System;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class ZalmetoSharePeople
    {
        public string ClusterTitle { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public int Count { get; set; }

        public string ContactId { get; set; }
        public bool HasMatch { get; set; }
        public DateTime UpdateTime { get; set; }

        public List<ZalmetoShare> Share { get; set; }
    }
}
