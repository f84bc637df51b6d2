// Stand-in for the Zalmeto web service: shares (plain, trade, recommendation), accept_all, the friends and
// exchanged photos they make, and the trades, pending trades and recommendations derived from them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalmetoServer
{
    public partial class Server
    {
        private void AddShareRoutes()
        {
            Add("POST", "zeus/share/photos", true, r => CreateShare(r, "plain", null, null));
            Add("POST", "zeus/share/photos/trade/event_by_time/{cluster}/{server}", true, r => CreateShare(r, "trade", r.Arg("cluster"), r.Arg("server")));
            // Friends invited to a trade have no event of their own in it: their side goes by the trade's id.
            Add("POST", "zeus/share/photos/trade/event_by_time/{cluster}", true, r => CreateShare(r, "trade", r.Arg("cluster"), r.Arg("cluster")));
            Add("POST", "zeus/share/photos/recommendation/{id}", true, ShareRecommendation);
            Add("POST", "zeus/share/accept_all", true, AcceptAll);
            Add("GET", "zeus/share/friends", true, r => Ok(new { friends = ShareFriends(r.User).Select(UserJson).Concat(AddressesSharedWith(r.User)).ToList() }));
            Add("GET", "zeus/shares/uid/{uid}/all", true, r => SharesWith(r, UserById(r.Arg("uid")), r.Arg("uid")));
            Add("GET", "zeus/shares/email/{email}", true, r => SharesWith(r, UserByEmail(r.Arg("email")), r.Arg("email")));
            Add("GET", "cf/share/exchange-{uid}/photos.json", true, Exchange);
            Add("GET", "cf/share/exchange-{uid}", true, Exchange);
            Add("POST", "photofinder/share/reminderTradeEmail.json", true, Reminder);
            Add("GET", "zeus/trade/device/{device}", true, Trades);
            Add("GET", "zeus/trade/pending", true, PendingTrades);
            Add("GET", "zeus/recommendation/device/{device}", true, Recommendations);
        }

        private Reply CreateShare(Req r, string kind, string cluster, string matchCluster)
        {
            var j = r.Json();
            var u = r.User;
            var emails = SplitList(Str(j, "recipients").ToLowerInvariant()).Where(e => e != u.Email).ToList();
            if (emails.Count == 0)
                return Fail(400, "No recipients.");
            var pids = SplitList(Str(j, "pids"));
            var unknown = pids.FirstOrDefault(pid => Visible(u, pid) == null);
            if (unknown != null)
                return Fail(404, "No such photo: " + unknown);
            var share = new Share
            {
                Id = NewId("s"), Sender = u.Uid, Kind = kind, Cluster = cluster, MatchCluster = matchCluster, Time = Now(),
                Pids = pids, Recipients = emails.Select(e => new Recipient { Email = e }).ToList()
            };
            _shares.Add(share);
            foreach (var rec in share.Recipients)
            {
                var to = UserByEmail(rec.Email);
                if (to != null)
                    Accept(share, rec, to);
                else
                    SendMail(rec.Email, "share", u.Fullname + " shared " + pids.Count + " photos with you on Zalmeto.");
            }
            return Ok(new
            {
                shareid = share.Id,
                shared_to = share.Recipients.Where(x => x.Accepted).Select(x => x.Email).ToList(),
                pending = share.Recipients.Where(x => !x.Accepted).Select(x => x.Email).ToList()
            });
        }

        private Reply ShareRecommendation(Req r)
        {
            var rec = _recs.FirstOrDefault(x => x.Id == r.Arg("id") && x.Owner == r.User.Uid);
            if (rec == null)
                return Fail(404, "No such recommendation.");
            var reply = CreateShare(r, "recommendation", rec.Cluster, rec.MatchCluster);
            if (reply.Code == 200)
                rec.Status = 1;
            return reply;
        }

        // A recipient who has an account gets the share (and a notification) at once; others on accept_all.
        private void Accept(Share s, Recipient rec, User to)
        {
            var from = UserById(s.Sender);
            rec.Uid = to.Uid;
            rec.Accepted = true;
            if (s.Kind == "plain")
                AddNote(to, "new_share", from.Fullname + " shared photos with you.", new { uid = from.Uid, email = from.Email, fullname = from.Fullname, pids = s.Pids });
            else
                AddNote(to, "new_trade", from.Fullname + " traded photos with you.", new { uid = from.Uid, email = from.Email, fullname = from.Fullname, pids = s.Pids, cluster_id = s.MatchCluster });
        }

        private Reply AcceptAll(Req r)
        {
            var count = 0;
            foreach (var s in _shares.Where(s => s.Sender != r.User.Uid))
            {
                foreach (var rec in s.Recipients.Where(x => !x.Accepted && string.Equals(x.Email, r.User.Email, StringComparison.OrdinalIgnoreCase)))
                {
                    Accept(s, rec, r.User);
                    count++;
                }
            }
            return Ok(new { accepted = count });
        }

        // Shares between u and the other person, either way (an unregistered other is known by email only).
        private List<Share> Between(User u, User other, string otherEmail)
        {
            return _shares.Where(s =>
                (s.Sender == u.Uid && s.Recipients.Any(x => other != null ? x.Uid == other.Uid || x.Email == other.Email : x.Email == otherEmail))
                || (other != null && s.Sender == other.Uid && s.Recipients.Any(x => x.Accepted && x.Uid == u.Uid)))
                .OrderBy(s => s.Time).ToList();
        }

        // Addresses without an account that the user shared with: listed by email, with no uid.
        private IEnumerable<object> AddressesSharedWith(User u)
        {
            return _shares.Where(s => s.Sender == u.Uid).SelectMany(s => s.Recipients).Select(x => x.Email).Distinct()
                .Where(e => UserByEmail(e) == null).Select(e => (object)new { uid = (string)null, email = e, fullname = e, facebookId = (string)null });
        }

        private Reply SharesWith(Req r, User other, string key)
        {
            if (other == null && key.IndexOf('@') < 0)
                return Fail(404, "No such user.");
            var pairs = Between(r.User, other, key.ToLowerInvariant())
                .SelectMany(s => s.Pids.Select(PhotoById).Where(p => p != null).Select(p => new { s, p }));
            var shares = Page(pairs, r.Q("pageSize"), r.Q("currentPage")).GroupBy(x => x.s).Select(g => new
            {
                shareId = g.Key.Id,
                timestamp = Text(g.Key.Time),
                photos = g.Select(x => new
                {
                    pid = x.p.Pid, ownerUid = x.p.Owner, title = x.p.Title, pathBase = PhotoUrl(x.p),
                    filenameOriginal = FileName(x.p.UploadPath), rotation = Text(x.p.Rotation),
                    dateTaken = Text(x.p.DateTaken), dateUploaded = Text(x.p.DateUploaded)
                }).ToList()
            });
            return Ok(new { shares = shares.ToList() });
        }

        private Reply Exchange(Req r)
        {
            var other = UserById(r.Arg("uid"));
            if (other == null)
                return Fail(404, "No such contact.");
            var photos = Between(r.User, other, null).SelectMany(s => s.Pids.Select(PhotoById).Where(p => p != null).Select(p =>
            {
                var json = PhotoJson(p);
                json["shareid"] = s.Id;
                json["actor"] = s.Sender;
                json["lastUpdateTime"] = DateText(s.Time);
                return json;
            }));
            // The site's page of the exchange (no .json): the photos' names as plain HTML.
            if (!r.Path.EndsWith(".json", StringComparison.Ordinal))
                return Page("Photos exchanged with " + other.Fullname, string.Join("<br>", photos.Select(p => p["filenameOriginal"])));
            return Ok(Page(photos, r.Q("pageSize"), r.Q("page")));
        }

        private Reply Reminder(Req r)
        {
            if (r.F("receiver").Trim().Length == 0)
                return Fail(400, "No receiver.");
            SendMail(r.F("receiver").Trim(), "trade-reminder", r.User.Fullname + " is waiting for your " + r.F("number")
                + " photos: " + r.F("message") + " " + r.F("cover_url"));
            return Ok(true);
        }

        // One line of a trade as u sees it: u's event (Cluster) with one other person.
        private class Line
        {
            public string Cluster, OtherUid, OtherEmail, OtherCluster;
            public long Updated;
            public bool Pending = true;
            public readonly List<Photo> Shared = new List<Photo>(), Received = new List<Photo>();
        }

        private List<Line> TradeLines(User u)
        {
            var lines = new List<Line>();
            foreach (var s in _shares.Where(s => s.Kind != "plain"))
            {
                var photos = s.Pids.Select(PhotoById).Where(p => p != null).ToList();
                if (s.Sender == u.Uid)
                {
                    foreach (var rec in s.Recipients)
                    {
                        var l = LineFor(lines, s.Cluster, rec.Email, s.MatchCluster, s.Time);
                        l.Shared.AddRange(photos);
                        if (rec.Accepted)
                        {
                            l.Pending = false;
                            l.OtherUid = rec.Uid;
                        }
                    }
                }
                else if (s.Recipients.Any(x => x.Accepted && x.Uid == u.Uid))
                {
                    var from = UserById(s.Sender);
                    var l = LineFor(lines, s.MatchCluster, from.Email, s.Cluster, s.Time);
                    l.Received.AddRange(photos);
                    l.Pending = false;
                    l.OtherUid = from.Uid;
                }
            }
            return lines;
        }

        private static Line LineFor(List<Line> lines, string cluster, string email, string otherCluster, long time)
        {
            var l = lines.FirstOrDefault(x => x.Cluster == cluster && x.OtherEmail == email);
            if (l == null)
            {
                l = new Line { Cluster = cluster, OtherEmail = email };
                lines.Add(l);
            }
            l.OtherCluster = otherCluster;
            l.Updated = Math.Max(l.Updated, time);
            return l;
        }

        private static object Item(Photo p)
        {
            return new { pid = p.Pid, uploaded = true, uploadDevice = p.Device, uploadPath = p.UploadPath };
        }

        // What u could still send for an event: u's uploaded photos and described device photos taken in [start, end].
        private List<object> ToShare(User u, IEnumerable<Photo> already, long start, long end)
        {
            var sent = new HashSet<string>(already.Select(p => p.Pid));
            var mine = Mine(u).ToList();
            var items = mine.Where(p => p.DateTaken >= start && p.DateTaken <= end && !sent.Contains(p.Pid)).Select(Item).ToList();
            items.AddRange(_metadata.Where(m => m.Owner == u.Uid && m.DateTaken >= start && m.DateTaken <= end
                    && !mine.Any(p => p.Device == m.Device && p.UploadPath == m.Path))
                .Select(m => (object)new { pid = (string)null, uploaded = false, uploadDevice = m.Device, uploadPath = m.Path }));
            return items;
        }

        // The whole days covering the photos of an event (or the day of its last activity).
        private static void Window(List<Line> lines, out long start, out long end)
        {
            var times = lines.SelectMany(l => l.Shared.Concat(l.Received)).Select(p => p.DateTaken).ToList();
            if (times.Count == 0)
                times.Add(lines.Max(l => l.Updated));
            start = times.Min() / 86400 * 86400;
            end = times.Max() / 86400 * 86400 + 86399;
        }

        private static List<string> Devices(List<Line> lines)
        {
            return lines.SelectMany(l => l.Shared).Select(p => p.Device).Where(d => !string.IsNullOrEmpty(d)).Distinct().ToList();
        }

        private Reply Trades(Req r)
        {
            var u = r.User;
            var device = r.Arg("device");
            u.Devices.Add(device);
            var list = new List<object>();
            foreach (var g in TradeLines(u).Where(l => !l.Pending).GroupBy(l => l.Cluster))
            {
                long start, end;
                var lines = g.ToList();
                var devices = Devices(lines);
                if (devices.Count == 0)
                    devices.Add(device);
                if (!devices.Contains(device))
                    continue;
                Window(lines, out start, out end);
                list.Add(new
                {
                    cluster_id = g.Key, deviceIds = devices, startDate = start, endDate = end,
                    matches = lines.Select(l => new
                    {
                        matchType = "em", matchUid = l.OtherUid, matchClusterId = l.OtherCluster, matchEmail = l.OtherEmail,
                        matchFullname = UserById(l.OtherUid).Fullname, updateTime = l.Updated,
                        itemsShared = l.Shared.Select(Item).ToList(), itemsToShare = ToShare(u, l.Shared, start, end),
                        itemsReceived = l.Received.Select(Item).ToList()
                    }).ToList()
                });
            }
            return Ok(Page(list, r.Q("pageSize"), r.Q("currentPage")));
        }

        private Reply PendingTrades(Req r)
        {
            var list = new List<object>();
            foreach (var g in TradeLines(r.User).Where(l => l.Pending).GroupBy(l => l.Cluster))
            {
                long start, end;
                var lines = g.ToList();
                Window(lines, out start, out end);
                list.Add(new
                {
                    cluster_id = g.Key, devideIds = Devices(lines), startDate = start, endDate = end,
                    pendings = lines.Select(l => new
                    {
                        matchEmail = l.OtherEmail, updateTime = l.Updated, itemsShared = l.Shared.Select(Item).ToList(),
                        itemsToShare = ToShare(r.User, l.Shared, start, end)
                    }).ToList()
                });
            }
            return Ok(list);
        }

        // A friend (connected or exchanging shares) took photos on a day u took photos too, and they have not traded it yet.
        private Reply Recommendations(Req r)
        {
            var u = r.User;
            u.Devices.Add(r.Arg("device"));
            var traded = new HashSet<string>(TradeLines(u).Select(l => l.Cluster + "|" + l.OtherEmail));
            var list = new List<object>();
            foreach (var f in Friends(u))
            {
                var theirDays = new HashSet<string>(Mine(f).Select(p => Day(p.DateTaken)));
                foreach (var g in Mine(u).GroupBy(p => Day(p.DateTaken)).Where(g => theirDays.Contains(g.Key)))
                {
                    var cluster = "day-" + g.Key;
                    if (traded.Contains(cluster + "|" + f.Email))
                        continue;
                    var id = "rec-" + u.Uid + "-" + f.Uid + "-" + g.Key;
                    var rec = _recs.FirstOrDefault(x => x.Id == id);
                    if (rec == null)
                    {
                        rec = new Recommendation { Id = id, Owner = u.Uid, Friend = f.Uid, Cluster = cluster, MatchCluster = cluster, Time = Now() };
                        _recs.Add(rec);
                        AddNote(u, "recommendation", "You and " + f.Fullname + " took photos on the same day.", new { matchUid = f.Uid, matchFullname = f.Fullname });
                    }
                    var start = g.Min(p => p.DateTaken) / 86400 * 86400;
                    list.Add(new
                    {
                        id = rec.Id, cluster_id = rec.Cluster, status = rec.Status, matchType = "em", matchUid = f.Uid,
                        matchClusterId = rec.MatchCluster, matchEmail = f.Email, matchFullname = f.Fullname, timestamp = rec.Time,
                        itemsToShare = ToShare(u, new Photo[0], start, start + 86399), startDate = start, endDate = start + 86399
                    });
                }
            }
            return Ok(Page(list, r.Q("pageSize"), r.Q("currentPage")));
        }
    }
}
