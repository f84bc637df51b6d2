/*
 * Holds a group of photos with its date range, title, categories and sharing state. New clusters
 * get a fresh GUID string Id and empty Photos and Categories lists. ThumbnailPhotos and Shared are
 * computed from Photos unless an explicit value applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalmeto.Core.Models
{
    public class Cluster
    {
        public Cluster()
        {
            Id = Guid.NewGuid().ToString();
            Count = 0;
            Photos = new List<Photo>();
            Categories = new List<ClusterCategory>();
            // Until set, the range is inverted: StartDate is the latest possible date and EndDate
            // the earliest.
            StartDate = DateTime.MaxValue;
            EndDate = DateTime.MinValue;
            LastUploadTime = null;
            MainImage = "";
            FullPath = "";
            Type = ClusterType.Local;
            IsDeleted = false;
        }

        /// <summary>
        /// Gives the copy its own Photos and Categories lists holding the same objects; Thumbnails,
        /// LinkOnlineAlbumId, LastModifyTime, IsNew and the stored shared flag are not copied and
        /// keep their defaults.
        /// </summary>
        public Cluster Clone()
        {
            return new Cluster()
            {
                Id = this.Id,
                Count = this.Count,
                Photos = new List<Photo>(this.Photos),
                Categories = new List<ClusterCategory>(this.Categories),
                StartDate = this.StartDate,
                EndDate = this.EndDate,
                MeanDate = this.MeanDate,
                Title = this.Title,
                LastUploadTime = this.LastUploadTime,
                MainImage = this.MainImage,
                FullPath = this.FullPath,
                Type = this.Type,
                IsDeleted = this.IsDeleted,
            };
        }

        private string _id;
        public string Id
        {
            get
            {
                return this._id;
            }
            set
            {
                this._id = value;
            }
        }
        public string Title { get; set; }

        public ClusterType Type { get; set; }

        public bool IsDeleted { get; set; }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime MeanDate { get; set; }
        public int Count { get; set; }
        public string MainImage { get; set; }
        public List<Photo> Photos { get; set; }
        public List<ClusterCategory> Categories { get; private set; }
        public string LinkOnlineAlbumId { get; set; }

        /// <summary>
        /// An explicit Thumbnails list wins; otherwise it returns the FullPath of the first photos,
        /// at most four: 6 photos give 4 paths, 3 photos give 3.
        /// </summary>
        public List<string> ThumbnailPhotos
        {
            get
            {
                if (Thumbnails != null) return Thumbnails;

                if (Photos.Count > 4)
                    return Photos.Select(p => p.FullPath).Take(4).ToList();

                return Photos.Select(p => p.FullPath).ToList();
            }
        }

        public List<string> Thumbnails { get; set; }

        private bool _shared = false;

        /// <summary>
        /// For Remote clusters the stored flag is returned; for other types the getter ignores it
        /// and is true when any photo is shared, so setting Shared only shows on remote clusters.
        /// </summary>
        public bool Shared
        {
            get
            {
                if (Type == ClusterType.Remote)
                    return _shared;
                return Photos.Any(p => p.Shared);
            }
            set
            {
                if (_shared == value) return;
                _shared = value;

            }
        }

        public DateTime? LastUploadTime { get; set; }
        public DateTime LastModifyTime { get; set; }

        public string FullPath { get; set; }
        public bool IsNew { get; set; }
    }
}
