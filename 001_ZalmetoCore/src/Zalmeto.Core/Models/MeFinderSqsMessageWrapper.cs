/*
 * Wraps a MeFinderSqsMessageModel so Json.NET writes and reads it under the "facebatch_request"
 * key; the empty constructor leaves it null.
 */
using Newtonsoft.Json;

namespace Zalmeto.Core.Models
{
    public class MeFinderSqsMessageWrapper
    {
        public MeFinderSqsMessageWrapper()
        {

        }

        public MeFinderSqsMessageWrapper(MeFinderSqsMessageModel model)
        {
            this.FacebatchRequest = model;
        }

        [JsonProperty("facebatch_request")]
        public MeFinderSqsMessageModel FacebatchRequest { get; set; }
    }
}
