/*
 * Maps one recommendation from JSON: its id, the target and source users, and the photos as a
 * sequence of strings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Zalmeto.Core.Models
{
    public class MeFinderRecommendation
    {
        [JsonProperty("recommendation_id")]
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }
        private string _id;

        [JsonProperty("target_user")]
        public MeFinderUser TargetUser
        {
            get { return _targetUser; }
            set { _targetUser = value; }
        }
        private MeFinderUser _targetUser;

        [JsonProperty("source_user")]
        public MeFinderUser SourceUser
        {
            get { return _sourceUser; }
            set { _sourceUser = value; }
        }
        private MeFinderUser _sourceUser;

        /// <summary>
        /// Typed as IEnumerable&lt;string&gt;, so callers can only enumerate; counting or indexing
        /// needs LINQ or a copy.
        /// </summary>
        [JsonProperty("photos")]
        public IEnumerable<string> Photos
        {
            get { return _photos; }
            set { _photos = value; }
        }
        private IEnumerable<string> _photos;
    }
}
