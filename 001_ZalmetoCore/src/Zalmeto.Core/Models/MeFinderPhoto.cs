/*
 * Describes one photo for JSON exchange: upload path, pid, dateTaken as a long, exif as a raw
 * string and a list of faces.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Zalmeto.Core.Models
{
    public class MeFinderPhoto
    {
        /// <summary>
        /// Faces starts as an empty list, so a new photo can take faces without a null check.
        /// </summary>
        public MeFinderPhoto()
        {
            Faces = new List<MeFinderFace>();
        }

        [JsonProperty("uploadPath")]
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }
        private string _path;

        [JsonProperty("pid")]
        public string PhotoId
        {
            get { return _id; }
            set { _id = value; }
        }
        private string _id;

        [JsonProperty("dateTaken")]
        public long DateTaken
        {
            get { return _dateTaken; }
            set { _dateTaken = value; }
        }
        private long _dateTaken;

        [JsonProperty("exif")]
        public string Exif
        {
            get { return _exif; }
            set { _exif = value; }
        }
        private string _exif;

        /// <summary>
        /// Faces is a public field rather than a property; the JsonProperty attribute still maps
        /// it.
        /// </summary>
        [JsonProperty("faces")]
        public List<MeFinderFace> Faces;
    }
}
