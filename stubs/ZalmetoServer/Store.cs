// Stand-in for the Zalmeto web service: the records it keeps in memory and the lookups shared by the routes.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ZalmetoServer
{
    public class User
    {
        public string Uid, Email, Password, Fullname, Refer;
        public int Marketing, AutoBackup, Sessions;
        public long Created, LastActivity;
        public readonly HashSet<string> Devices = new HashSet<string>();
    }

    public class Photo
    {
        public string Pid, Owner, Hash, Device, UploadPath, Folder, Key, AlbumId, Title = "";
        public long DateTaken, DateUploaded, Size;
        public int Rotation, Width, Height, Permission;
    }

    public class Album
    {
        public string Aid, Owner, Folder, Name;
        public long Updated;
    }

    public class Comment
    {
        public string Id, Pid, Uid, Message;
        public long Time;
    }

    public class Recipient
    {
        public string Email, Uid;
        public bool Accepted;
    }

    // Kind: plain, trade or recommendation; Cluster is the sender's event, MatchCluster the recipients'.
    public class Share
    {
        public string Id, Sender, Kind, Cluster, MatchCluster;
        public long Time;
        public List<string> Pids;
        public List<Recipient> Recipients;
    }

    public class Invitation
    {
        public string From, InvId, InvType, Name;
        public int Status;
        public long Updated;
    }

    public class Note
    {
        public string Id, Owner, Type, Text, Extra;
        public int Status;
    }

    public class Recommendation
    {
        public string Id, Owner, Friend, Cluster, MatchCluster;
        public int Status;
        public long Time;
    }

    // A photo on a device that the client described in uploaded metadata.
    public class Meta
    {
        public string Owner, Device, Path;
        public long DateTaken;
    }

    public class Mail
    {
        public string To, Kind, Text;
        public long Time;
    }

    public partial class Server
    {
        private readonly List<User> _users = new List<User>();
        private readonly Dictionary<string, User> _tokens = new Dictionary<string, User>();
        private readonly Dictionary<string, User> _sessions = new Dictionary<string, User>();
        private readonly List<Photo> _photos = new List<Photo>();
        private readonly List<Album> _albums = new List<Album>();
        private readonly List<Comment> _comments = new List<Comment>();
        private readonly List<Share> _shares = new List<Share>();
        private readonly List<Invitation> _invitations = new List<Invitation>();
        private readonly HashSet<string> _connections = new HashSet<string>();
        private readonly List<Note> _notes = new List<Note>();
        private readonly List<Recommendation> _recs = new List<Recommendation>();
        private readonly List<Meta> _metadata = new List<Meta>();
        private readonly Dictionary<string, byte[]> _objects = new Dictionary<string, byte[]>();
        private readonly List<Mail> _mails = new List<Mail>();

        // The mails the real service would have sent (password reset, invitations, shares, reminders).
        public List<Mail> SentMails()
        {
            lock (_lock)
                return _mails.ToList();
        }

        private void SendMail(string to, string kind, string text)
        {
            _mails.Add(new Mail { To = to, Kind = kind, Text = text, Time = Now() });
        }

        private User UserByEmail(string email)
        {
            email = (email ?? "").Trim();
            return _users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        private User UserById(string uid)
        {
            return _users.FirstOrDefault(u => u.Uid == uid);
        }

        private static object UserJson(User u)
        {
            return new { uid = u.Uid, email = u.Email, fullname = u.Fullname, facebookId = (string)null };
        }

        private Photo PhotoById(string pid)
        {
            return _photos.FirstOrDefault(p => p.Pid == pid);
        }

        private IEnumerable<Photo> Mine(User u)
        {
            return _photos.Where(p => p.Owner == u.Uid);
        }

        // A photo is visible to its owner, to whoever shared it and to the recipients who accepted it.
        private Photo Visible(User u, string pid)
        {
            var p = PhotoById(pid);
            if (p == null || p.Owner == u.Uid)
                return p;
            return _shares.Any(s => s.Pids.Contains(pid) && (s.Sender == u.Uid || s.Recipients.Any(r => r.Accepted && r.Uid == u.Uid))) ? p : null;
        }

        private string PhotoUrl(Photo p)
        {
            return p.Key == null ? "" : ZalmetoUrl + "s3/" + string.Join("/", p.Key.Split('/').Select(Uri.EscapeDataString));
        }

        private static string FileName(string path)
        {
            var s = path ?? "";
            return s.Substring(Math.Max(s.LastIndexOf('/'), s.LastIndexOf('\\')) + 1);
        }

        private Dictionary<string, object> PhotoJson(Photo p)
        {
            var taken = FromUnix(p.DateTaken);
            var up = FromUnix(p.DateUploaded);
            var url = PhotoUrl(p);
            return new Dictionary<string, object>
            {
                { "id", p.Pid }, { "owner", p.Owner }, { "appId", "zalmeto" }, { "host", "127.0.0.1:" + Port },
                { "title", p.Title }, { "description", "" }, { "key", p.Key }, { "hash", p.Hash }, { "size", p.Size },
                { "width", p.Width }, { "height", p.Height }, { "rotation", p.Rotation },
                { "latitude", null }, { "longitude", null }, { "views", 0 }, { "status", 1 }, { "permission", p.Permission },
                { "license", "" }, { "dateTaken", Text(p.DateTaken) }, { "dateTakenDay", taken.Day },
                { "dateTakenMonth", taken.Month }, { "dateTakenYear", taken.Year }, { "dateUploaded", Text(p.DateUploaded) },
                { "dateUploadedDay", up.Day }, { "dateUploadedMonth", up.Month }, { "dateUploadedYear", up.Year },
                { "dateSortByDay", Day(p.DateTaken) }, { "filenameOriginal", FileName(p.UploadPath) }, { "pathBase", url },
                { "albums", p.AlbumId == null ? new string[0] : new[] { p.AlbumId } }, { "groups", new string[0] },
                { "tags", new string[0] }, { "path100x100", url }, { "path100x100CR", url }, { "path200x200", url },
                { "path200x200CR", url }, { "url", url }
            };
        }

        private void AddNote(User to, string type, string text, object extra)
        {
            _notes.Add(new Note { Id = NewId("n"), Owner = to.Uid, Type = type, Text = text, Extra = JsonConvert.SerializeObject(extra) });
        }

        private static string Pair(string a, string b)
        {
            return string.CompareOrdinal(a, b) < 0 ? a + "|" + b : b + "|" + a;
        }

        private List<User> Connected(User u)
        {
            return _users.Where(x => x != u && _connections.Contains(Pair(u.Uid, x.Uid))).ToList();
        }

        // Users u has exchanged shares with (sent to and accepted, or received and accepted).
        private List<User> ShareFriends(User u)
        {
            var ids = new HashSet<string>();
            foreach (var s in _shares)
            {
                if (s.Sender == u.Uid)
                    ids.UnionWith(s.Recipients.Where(r => r.Accepted).Select(r => r.Uid));
                else if (s.Recipients.Any(r => r.Accepted && r.Uid == u.Uid))
                    ids.Add(s.Sender);
            }
            return _users.Where(x => ids.Contains(x.Uid)).ToList();
        }

        private List<User> Friends(User u)
        {
            return Connected(u).Union(ShareFriends(u)).ToList();
        }
    }
}
