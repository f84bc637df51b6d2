/*
 * Holds a traded cluster with its latest message, update date, matched contacts and suggestions,
 * plus per-contact match records.
 */
using System;
using System.Collections.Generic;

namespace Zalmeto.Core.Models
{
    public class TradedCluster
    {
        /// <summary>
        /// Leaves Id as Guid.Empty and both lists null; callers must assign them before use.
        /// </summary>
        public TradedCluster() { }

        Guid _id;
        public Guid Id { get { return _id; } set { _id = value; } }

        public string LatestMessage { get; set; }

        public DateTime UpdateDate { get; set; }

        public List<TradedMatch> TradedContacts { get; set; }

        public List<TradeSuggestion> Suggestions { get; set; }
    }


    public class TradedMatch
    {
        public string ContactId { get; set; }
        public string ContactName { get; set; }
        public bool HasMatch { get; set; }
        public DateTime MatchDate { get; set; }
        public List<string> Thumbnails { get; set; }
    }
}
