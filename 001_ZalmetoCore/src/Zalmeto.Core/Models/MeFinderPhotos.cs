/*
 * Groups photos from one upload device and one user into a batch for JSON exchange, tagged with a
 * timestamp and a batch Guid.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Zalmeto.Core.Models
{ 
    public class MeFinderPhotos
    {
        /// <summary>
        /// Each new batch gets a fresh random Guid and an empty photo list. Deserialization runs
        /// this constructor first, then overwrites FacebatchId when the JSON has facebatch_id.
        /// </summary>
        public MeFinderPhotos()
        {
            FacebatchId = Guid.NewGuid();
            Photos = new List<MeFinderPhoto>();
        }

        [JsonProperty("uploadDevice")]
        public string DeviceId
        {
            get { return _deviceId; }
            set { _deviceId = value; }
        }
        private string _deviceId;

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

        [JsonProperty("uid")]
        public string UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }
        private string _userId;

        [JsonProperty("photos")]
        public IList<MeFinderPhoto> Photos;
    }
}
