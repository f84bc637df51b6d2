/*
 * Holds two recommendation sequences from JSON, give and get, both null until set or deserialized
 * since no default is assigned.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Zalmeto.Core.Models
{
    public class MeFinderRecommendations
    {
        [JsonProperty("give")]
        public IEnumerable<MeFinderRecommendation> Give
        {
            get { return _recommendationsGive; }
            set { _recommendationsGive = value; }
        }
        private IEnumerable<MeFinderRecommendation> _recommendationsGive;

        /// <summary>
        /// The property is named Get after its JSON key; it is an ordinary property, not a method.
        /// </summary>
        [JsonProperty("get")]
        public IEnumerable<MeFinderRecommendation> Get
        {
            get { return _recommendationsGet; }
            set { _recommendationsGet = value; }
        }
        private IEnumerable<MeFinderRecommendation> _recommendationsGet;
    }
}
