/*
 * Carries the batch Guid, timestamp and user id of a MeFinderPhotos batch as a JSON message
 * without the photos themselves.
 */
using System;
using Newtonsoft.Json;

namespace Zalmeto.Core.Models
{
    public class MeFinderSqsMessageModel
    {
        public MeFinderSqsMessageModel() { }

        /// <summary>
        /// Copies only FacebatchId, Timestamp and UserId, leaving DeviceId and Photos behind; here
        /// the user id serializes as user_id instead of uid.
        /// </summary>
        public MeFinderSqsMessageModel(MeFinderPhotos item)
        {
            FacebatchId = item.FacebatchId;
            Timestamp = item.Timestamp;
            UserId = item.UserId;
        }

        [JsonProperty("facebatch_id")]
        public Guid FacebatchId
        {
            get { return _facebatchId; }
            set { _facebatchId = value; }
        }

        private Guid _facebatchId;

        [JsonProperty("timestamp")]
        public long Timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }

        private long _timestamp;

        [JsonProperty("user_id")]
        public string UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        private string _userId;
    }
}
