/*
 * Maps the JSON fields face_image_id and proportional_rect onto two strings; the rectangle stays
 * unparsed text here.
 */
using Newtonsoft.Json;

namespace Zalmeto.Core.Models
{ 
    public class MeFinderFace
    {
        [JsonProperty("face_image_id")]
        public string FaceId
        {
            get { return _faceId; }
            set { _faceId = value; }
        }
        private string _faceId;

        [JsonProperty("proportional_rect")]
        public string ProportionalRectangle
        {
            get { return _proportionalRect; }
            set { _proportionalRect = value; }
        }
        private string _proportionalRect;
    }
}
