/*
 * Describes a photo and its raw EXIF entries. Photo carries identity, dates, upload and sharing
 * flags, and also serves as its own equality comparer. The comparer keys on ZalmetoId, falling
 * back to Id, so an instance can be handed to a hash set or LINQ Distinct. Members marked
 * JsonIgnore are dropped when the photo is serialized.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zalmeto.Core.Models
{
    public class ExifItem
    {
        /// <summary>
        /// IFD in Int32 format
        /// </summary>
        public int Id { get; set; }

        public int Len { get; set; }

        public short Type { get; set; }

        /// <summary>
        /// Raw entry bytes, kept uninterpreted.
        /// </summary>
        public byte[] Value { get; set; }
    }

    public class Photo : IEqualityComparer<Photo>
    {
        private string _id;

        [JsonIgnore]
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public string PId { get; set; }

        public string DeviceId { get; set; }

        public string Name { get; set; }

        [JsonIgnore] // the location it's not related any more after the migration
        public string Path { get; set; }

        public string HashCode { get; set; }

        public DateTime TakenDate { get; set; }

        public DateTime CreateDate { get; set; }

        public DateTime FoundDate { get; set; }

        public string AwsFileName { get; set; }

        public bool IsUploadedToS3 { get; set; }

        public long Size { get; set; }

        public Dictionary<string, string> Exif { get; set; }

        [JsonIgnore]
        public string Url { get; set; }

        [JsonIgnore]
        public bool Uploaded { get; set; }

        public string FullPath
        {
            // Getter-only but still serialized, since it lacks JsonIgnore. With Url empty, Path
            // "C:\Pics" and Name "a.jpg" give C:\Pics\a.jpg; a non-empty Url wins.
            get { return string.IsNullOrEmpty(Url) ? Path + "\\" + Name : Url; }
        }

        //In device, means the photo has been uploaded and has a relative zalmeto id
        [JsonIgnore]
        public string ZalmetoId { get; set; }

        [JsonIgnore]
        public int RotateAngle { get; set; }

        public string Title { get; set; }

        public bool ScannedForFaces { get; set; }

        [JsonIgnore]
        public bool Shared { get; set; }

        public bool Favourite { get; set; }

        [JsonIgnore]
        public string ClusterId { get; set; }

        [JsonIgnore]
        public bool IsRemote { get; set; }

        public Photo()
            : this(null)
        {
        }

        public Photo(string deviceId)
        {
            // A fresh Guid with its dashes removed gives a 32-character hex string. Id starts as
            // the same value, so a new photo compares by it until a ZalmetoId is set.
            PId = Guid.NewGuid().ToString().Replace("-", "");
            Id = PId;
            Exif = new Dictionary<string, string>();
            HashCode = "hash";
            RotateAngle = 0;
            Title = "";
            DeviceId = deviceId;
            Shared = false;
            Uploaded = false;
        }

        /// <summary>
        /// ZalmetoId, when set, overrides Id on each side, so a photo with ZalmetoId "a" matches
        /// one whose Id is "a". If either resolved id is null or empty the result is false, even
        /// for the same instance. A null argument throws.
        /// </summary>
        public bool Equals(Photo x, Photo y)
        {
            var xId = x.ZalmetoId ?? x.Id;
            var yId = y.ZalmetoId ?? y.Id;

            if (string.IsNullOrEmpty(xId) || string.IsNullOrEmpty(yId))
            {
                return false;
            }

            return xId.Equals(yId);
        }

        public int GetHashCode(Photo photo)
        {
            // Uses the same ZalmetoId-then-Id key as Equals, so equal photos hash alike; throws if
            // both are null.
            var id = photo.ZalmetoId ?? photo.Id;
            return id.GetHashCode();
        }

        /// <summary>
        /// Copies metadata and upload state from another photo but leaves identity, name, path,
        /// title, device and URL untouched. Exif is assigned by reference, so both photos then
        /// share one dictionary.
        /// </summary>
        public void Update(Photo photo)
        {
            HashCode = photo.HashCode;
            TakenDate = photo.TakenDate;
            CreateDate = photo.CreateDate;
            FoundDate = photo.FoundDate;
            Exif = photo.Exif;
            ScannedForFaces = photo.ScannedForFaces;
            Size = photo.Size;
            ZalmetoId = photo.ZalmetoId;
            Favourite = photo.Favourite;
            Uploaded = photo.Uploaded;
        }
    }

    public class PhotoComment
    {
        public string Message { get; set; }
        public DateTime Time { get; set; }
        public string UserId { get; set; }
        public string FullName { get; set; }
    }
}
