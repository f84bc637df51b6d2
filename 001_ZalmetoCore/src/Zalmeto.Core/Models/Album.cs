/*
 * Holds an album's identity, owner, cover photo and a page of photo previews together with paging
 * counters. Every member is a plain get/set pair and the constructor sets nothing, so strings,
 * Cover and PhotoPreviews start null and the counters start at 0.
 */
using System.Collections.Generic;

namespace Zalmeto.Core.Models
{ 
    public class Album
    {
        //basic information
        private string _id;
        private string _owner;
        private string _actor;
        private string _name;
        private string _groups;
        private Photo _cover;
        /// <summary>
        /// None of the paging counters are computed from each other here; whoever fills the album
        /// must keep TotalRows, PageSize, CurrentPage and TotalPages consistent.
        /// </summary>
        private int _totalRows;
        private int _count;
        private int _currentPage;
        private int _currentRows;
        private int _pageSize;
        private int _totalPages;    
        /// <summary>
        /// Set only by assignment; no list is created by default, so readers must handle null.
        /// </summary>
        private IList<Photo> _photopreviews;

        public string Id
        {
            get{ return _id; }
            set{ _id = value; }
        }

        public string Owner
        {
            get{ return _owner; }
            set{ _owner = value; }
        }

        public string Actor
        {
            get{ return _actor; }
            set{ _actor = value; }
        }

        public string Name
        {
            get{ return _name; }
            set{ _name = value; }
        }

        public string Groups
        {
            get{ return _groups; }
            set{ _groups = value; }
        }

        public Photo Cover
        {
            get{ return _cover; }
            set{ _cover = value; }
        }

        public int TotalRows
        {
            get{ return _totalRows; }
            set{ _totalRows = value; }
        }

        public int Count
        {
            get{ return _count; }
            set{ _count = value; }
        }

        public int CurrentPage
        {
            get{ return _currentPage; }
            set{ _currentPage = value; }
        }

        public int CurrentRows
        {
            get{ return _currentRows; }
            set{ _currentRows = value; }
        }

        public int PageSize
        {
            get{ return _pageSize; }
            set{ _pageSize = value; }
        }

        public int TotalPages
        {
            get{ return _totalPages; }
            set{ _totalPages = value; }
        }

        public IList<Photo> PhotoPreviews
        {
            get{ return _photopreviews; }
            set{ _photopreviews = value; }
        }

        public Album()
        {
        }
    }
}
