/*
 * Holds one photo's record as settable properties with no behavior of its own. Most values are
 * typed as strings, including size, width, height, views, latitude and longitude, so callers must
 * parse them before doing arithmetic. Only status and shareStatus are int, and the EXIF aperture,
 * ISO and focal length are float.
 */
namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class ZalmetoAlbumCover
    {
        public string id { get; set; }
        public string owner { get; set; }
        public string actor { get; set; }
        public string appId { get; set; }
        public string host { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public string key { get; set; }
        public string hash { get; set; }
        public string size { get; set; }
        public string width { get; set; }
        public string height { get; set; }
        public string rotation { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string views { get; set; }
        public int status { get; set; }
        public string permission { get; set; }
        public string license { get; set; }

        /// <summary>
        /// Each date is kept whole and also as separate day, month and year strings. Nothing here
        /// keeps those parts in step with the whole value.
        /// </summary>
        public string dateTaken { get; set; }
        public string dateTakenDay { get; set; }
        public string dateTakenMonth { get; set; }
        public string dateTakenYear { get; set; }
        public string dateUploaded { get; set; }
        public string dateUploadedDay { get; set; }
        public string dateUploadedMonth { get; set; }
        public string dateUploadedYear { get; set; }
        public string dateSortByDay { get; set; }

        public string filenameOriginal { get; set; }
        public string pathOriginal { get; set; }
        public string pathBase { get; set; }
        /// <summary>
        /// These array properties default to null, not empty, until assigned.
        /// </summary>
        public string[] albums { get; set; }
        public string[] albumsNames { get; set; }
        public string[] groups { get; set; }
        public string[] tags { get; set; }

        public string uploadDevice { get; set; }
        public string uploadPath { get; set; }
        public string cameraMakeModel { get; set; }
        public string cameraLens { get; set; }
        public string country { get; set; }
        public string crovince { get; set; }
        public string city { get; set; }

        /// <summary>
        /// isLink is a string rather than a bool, while shareStatus is an int.
        /// </summary>
        public string isLink { get; set; }
        public int shareStatus { get; set; }

        public string hashOriginal { get; set; }
        /// <summary>
        /// Thumbnails come in 100X100 and 200X200 sizes, each with a plain and an xCr variant. Each
        /// is stored both as a single path string and as a string array.
        /// </summary>
        public string path100X100 { get; set; }
        public string path100X100xCr { get; set; }
        public string path200X200 { get; set; }
        public string path200X200xCr { get; set; }
        public string[] photo100X100 { get; set; }
        public string[] photo100X100xCr { get; set; }
        public string[] photo200X200 { get; set; }
        public string[] photo200X200xCr { get; set; }

        public string exifCameraMake { get; set; }

        public string exifCameraModel { get; set; }
        /// <summary>
        /// The float EXIF fields read 0 when unset, which cannot be told apart from an explicit 0.
        /// </summary>
        public float  exifFNumber { get; set; }
        public string exifExposureTime { get; set; }
        public float  exifISOSpeed { get; set; }
        public float  exifFocalLength { get; set; }


    }
}
