/*
 * Plain data holders for photo albums, with no behaviour. ZalmetoAlbumWithPreviews lists its
 * photos as ZalmetoPhotoId entries that carry only a pid. ZalmetoAlbum carries a cover
 * ZalmetoPhoto and paging fields. ZalmetoPhotoComment holds one comment on a photo.
 */
using System;
using System.Collections.Generic;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class ZalmetoPhotoId {
        public string pid { get; set; }
    }

    public class ZalmetoAlbumWithPreviews {
        public string aid { get; set; }
        public string name { get; set; }
        public DateTime updateTime { get; set; }
        public int count { get; set; }
        /// <summary>
        /// This is an int, not a bool, and nothing here gives its values a meaning.
        /// </summary>
        public int shared { get; set; }
        /// <summary>
        /// Nothing ties this list's length to count, so the two can differ. With no initializer, it
        /// stays null until it is assigned.
        /// </summary>
        public List<ZalmetoPhotoId> items { get; set; }
    }

    public class ZalmetoPhotoComment {
        public string uid { get; set; }
        public string fullname { get; set; }
        public string comment_id { get; set; }
        public string message { get; set; }
        public DateTime timestamp { get; set; }
    }

    public class ZalmetoAlbum {
        public String id {get;set;}
        public String owner {get;set;}
        public String actor {get;set;}
        public String name {get;set;}
        public String groups {get;set;}
        public ZalmetoPhoto cover {get;set;}
        /// <summary>
        /// The paging fields are independent, settable values. Nothing here derives totalPages from
        /// totalRows and pageSize, so readers must take each value as given.
        /// </summary>
        public Int32 totalRows {get;set;}
        public Int32 count {get;set;}
        public Int32 currentPage {get;set;}
        public Int32 currentRows {get;set;}
        public Int32 pageSize {get;set;}
        public Int32 totalPages {get;set;}
        
    }
}
