/*
 * Describes one exchanged photo: share, owner and actor ids, app id, storage host, key and hash,
 * size and dimensions, location, view count, status and permission codes, capture and upload
 * dates, file name and path, album, group and tag lists, and a url. The class is a flat set of
 * get/set properties with no logic, so no value is checked against another. Dates come both as
 * strings and as separate day, month and year ints, and these are stored independently of each
 * other.
 */
namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class ZalmetoExcahngedPhoto
    {
        private string _lastUpdateTime;
        public string lastUpdateTime
        {
            get { return _lastUpdateTime; }
            set { _lastUpdateTime = value; }
        }

        private string _shareid;
        public string shareid
        {
            get { return _shareid; }
            set { _shareid = value; }
        }

        private string _id;
        public string id
        {
            get { return _id; }
            set { _id = value; }
        }

        private string _owner;
        public string owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        private string _actor;
        public string actor
        {
            get { return _actor; }
            set { _actor = value; }
        }

        private string _appId;
        public string appId
        {
            get { return _appId; }
            set { _appId = value; }
        }

        private string _host;
        public string host
        {
            get { return _host; }
            set { _host = value; }
        }

        private string _title;
        public string title
        {
            get { return _title; }
            set { _title = value; }
        }

        private string _description;
        public string description
        {
            get { return _description; }
            set { _description = value; }
        }

        private string _key;
        public string key
        {
            get { return _key; }
            set { _key = value; }
        }

        private string _hash;
        public string hash
        {
            get { return _hash; }
            set { _hash = value; }
        }

        /// <summary>
        /// size is a long, so byte counts above the int limit of 2,147,483,647 still fit, unlike
        /// the int fields below.
        /// </summary>
        private long _size;
        public long size
        {
            get { return _size; }
            set { _size = value; }
        }

        /// <summary>
        /// width and height are ints that default to zero, so a photo whose dimensions were never
        /// set reports 0 by 0.
        /// </summary>
        private int _width;
        public int width
        {
            get { return _width; }
            set { _width = value; }
        }

        private int _height;
        public int height
        {
            get { return _height; }
            set { _height = value; }
        }

        /// <summary>
        /// rotation is a plain int, and no range is enforced on it.
        /// </summary>
        private int _rotation;
        public int rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        /// <summary>
        /// latitude and longitude are strings, so they are neither parsed nor range-checked; a
        /// caller that needs numbers must convert them.
        /// </summary>
        private string _latitude;
        public string latitude
        {
            get { return _latitude; }
            set { _latitude = value; }
        }

        private string _longitude;
        public string longitude
        {
            get { return _longitude; }
            set { _longitude = value; }
        }

        private int _views;
        public int views
        {
            get { return _views; }
            set { _views = value; }
        }

        /// <summary>
        /// status and permission are int codes whose meanings are not defined in this class.
        /// </summary>
        private int _status;
        public int status
        {
            get { return _status; }
            set { _status = value; }
        }

        private int _permission;
        public int permission
        {
            get { return _permission; }
            set { _permission = value; }
        }

        private string _license;
        public string license
        {
            get { return _license; }
            set { _license = value; }
        }

        /// <summary>
        /// dateTaken and its day, month and year parts are set separately. Assigning dateTaken does
        /// not update dateTakenDay, dateTakenMonth or dateTakenYear, so the four values can
        /// disagree.
        /// </summary>
        private string _dateTaken;
        public string dateTaken
        {
            get { return _dateTaken; }
            set { _dateTaken = value; }
        }

        private int _dateTakenDay;
        public int dateTakenDay
        {
            get { return _dateTakenDay; }
            set { _dateTakenDay = value; }
        }

        private int _dateTakenMonth;
        public int dateTakenMonth
        {
            get { return _dateTakenMonth; }
            set { _dateTakenMonth = value; }
        }

        private int _dateTakenYear;
        public int dateTakenYear
        {
            get { return _dateTakenYear; }
            set { _dateTakenYear = value; }
        }

        /// <summary>
        /// As with the capture date, dateUploaded and its three int parts are independent, and each
        /// must be assigned on its own.
        /// </summary>
        private string _dateUploaded;
        public string dateUploaded
        {
            get { return _dateUploaded; }
            set { _dateUploaded = value; }
        }

        private int _dateUploadedDay;
        public int dateUploadedDay
        {
            get { return _dateUploadedDay; }
            set { _dateUploadedDay = value; }
        }

        private int _dateUploadedMonth;
        public int dateUploadedMonth
        {
            get { return _dateUploadedMonth; }
            set { _dateUploadedMonth = value; }
        }

        private int _dateUploadedYear;
        public int dateUploadedYear
        {
            get { return _dateUploadedYear; }
            set { _dateUploadedYear = value; }
        }

        private string _filenameOriginal;
        public string filenameOriginal
        {
            get { return _filenameOriginal; }
            set { _filenameOriginal = value; }
        }

        private string _pathBase;
        public string pathBase
        {
            get { return _pathBase; }
            set { _pathBase = value; }
        }

        /// <summary>
        /// The albums, groups and tags arrays start null, not empty, so callers must check them
        /// before iterating.
        /// </summary>
        private string[] _albums;
        public string[] albums
        {
            get { return _albums; }
            set { _albums = value; }
        }

        private string[] _groups;
        public string[] groups
        {
            get { return _groups; }
            set { _groups = value; }
        }

        private string[] _tags;
        public string[] tags
        {
            get { return _tags; }
            set { _tags = value; }
        }

        /// <summary>
        /// url is stored as given; nothing here builds it from host, pathBase or filenameOriginal.
        /// </summary>
        private string _url;
        public string url
        {
            get { return _url; }
            set { _url = value; }
        }
    }
}
