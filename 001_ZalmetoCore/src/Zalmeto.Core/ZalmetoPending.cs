/*
 * Holds one pending match: an email, an update time, and two SharedItem lists for items already
 * shared and items still to share.
 */
using System;
using System.Collections.Generic;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class ZalmetoPending
    {
        /// <summary>
        /// The email defaults to an empty string and both lists start empty, so a new instance has
        /// no null members unless a setter assigns null. updateTime defaults to DateTime.MinValue.
        /// </summary>
        private string _email = "";
        public string matchEmail
        {
            get { return _email; }
            set { _email = value; }
        }

        private DateTime _updateTime;
        public DateTime updateTime
        {
            get { return _updateTime; }
            set { _updateTime = value; }
        }

        private List<SharedItem> _itemsShared = new List<SharedItem>();
        public List<SharedItem> itemsShared
        {
            get { return _itemsShared; }
            set { _itemsShared = value; }
        }

        private List<SharedItem> _itemsToShare = new List<SharedItem>();
        public List<SharedItem> itemsToShare
        {
            get { return _itemsToShare; }
            set { _itemsToShare = value; }
        }
    }
}
