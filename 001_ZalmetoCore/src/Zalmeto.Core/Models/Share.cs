/*
 * Groups photos, invitee contacts and group names into one share with a message and a start time,
 * and adds a Photo subtype carrying share metadata. Share's constructor gives each list an empty
 * instance rather than null, so callers can add to them directly. The setters can still replace a
 * list with anything, including null.
 */
using System;
using System.Collections.Generic;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;

namespace Zalmeto.Core.Models
{
    public class Share
    {
        private Guid _id;
        private List<Photo> _photos;
        private List<Contact> _invitees;
        private List<string> _groups;

        private string _message;
        private DateTime _initTime;
        private ZalmetoShares _kShare;

        public Share()
        {
            Id = Guid.NewGuid();
            Photos = new List<Photo>();
            Invitees = new List<Contact>();
            Groups = new List<string>();
            // Local time, not UTC.
            InitTime = DateTime.Now;
            // Stays null until a caller assigns it.
            KShares = null;
        }

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public List<Photo> Photos
        {
            get { return _photos; }
            set { _photos = value; }
        }

        public List<Contact> Invitees
        {
            get { return _invitees; }
            set { _invitees = value; }
        }

        public List<string> Groups
        {
            get { return _groups; }
            set { _groups = value; }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public DateTime InitTime
        {
            get { return _initTime; }
            set { _initTime = value; }
        }

        public ZalmetoShares KShares
        {
            get { return _kShare; }
            set { _kShare = value; }
        }
    }

    /// <summary>
    /// Inherits Photo's constructor, so each shared photo still gets its own fresh PId and Id. The
    /// added fields hold a share id, a contact id, a received flag and a share time.
    /// </summary>
    public class SharedPhoto : Photo
    {
        private string _shareId;
        private bool _isReceived;
        private DateTime _shareTime;
        private string _contactId;

        public string ShareId { get { return _shareId; } set { _shareId = value; } }

        public bool IsReceived { get { return _isReceived; } set { _isReceived = value; } }

        public DateTime ShareTime { get { return _shareTime; } set { _shareTime = value; } }

        public string ContactId { get { return _contactId; } set { _contactId = value; } }
    }
}
