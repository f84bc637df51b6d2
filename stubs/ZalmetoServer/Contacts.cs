// Stand-in for the Zalmeto web service: invitations and the connections they make, verification of emails
// against accounts, the Zalmeto contact lists, notifications and the contacts import gateway.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ZalmetoServer
{
    public partial class Server
    {
        private static readonly string[] InviteStatus = { "invited", "accepted", "ignored" };

        private void AddContactRoutes()
        {
            Add("POST", "zeus/contact/invite", true, Invite);
            Add("GET", "zeus/contact/sent_invite", true, SentInvites);
            Add("GET", "zeus/contact/received_invite", true, ReceivedInvites);
            Add("POST", "zeus/contact/received_invite", true, AnswerInvites);
            Add("GET", "zeus/user/connected", true, r => Ok(new { users = Connected(r.User).Select(UserJson).ToList() }));
            Add("POST", "zeus/user/verify", true, Verify);
            Add("GET", "cfcontact/list.json", true, ZalmetoContacts);
            Add("GET", "zeus/contacts", true, NewContacts);
            Add("GET", "zeus/notifications", true, r => Ok(new
            {
                notifications = _notes.Where(n => n.Owner == r.User.Uid).Select(n => new
                {
                    id = n.Id, owner = n.Owner, type = n.Type, text = n.Text, extra = n.Extra, status = n.Status
                }).ToList()
            }));
            Add("POST", "zeus/notification/{id}/{status}", true, SetNoteStatus);
            Add("GET", "cf/contacts/gmail", false, r => new Reply { Status = 302, Location = ZalmetoUrl + "cf/gatewayPhotoFinder", Raw = new byte[0] });
            Add("GET", "cf/contacts/yahoomail", false, r => new Reply { Status = 302, Location = ZalmetoUrl + "cf/gatewayPhotoFinder", Raw = new byte[0] });
            // No mail provider is reachable from here, so the imported address book is empty.
            Add("GET", "cf/gatewayPhotoFinder", false, r => new Reply { Raw = Encoding.UTF8.GetBytes("<html><body>[]</body></html>"), ContentType = "text/html" });
        }

        private Reply Invite(Req r)
        {
            var u = r.User;
            var invitees = r.Json()["invitees"] as JArray;
            if (invitees == null || invitees.Count == 0)
                return Fail(400, "No invitees.");
            foreach (var i in invitees)
            {
                var type = Str(i, "invType").Length > 0 ? Str(i, "invType") : "email";
                var id = type == "email" ? Str(i, "invId").Trim().ToLowerInvariant() : Str(i, "invId").Trim();
                if (id.Length == 0 || id == u.Email)
                    continue;
                var inv = _invitations.FirstOrDefault(x => x.From == u.Uid && x.InvId == id && x.InvType == type);
                if (inv == null)
                    _invitations.Add(inv = new Invitation { From = u.Uid, InvId = id, InvType = type });
                inv.Name = Str(i, "fullname").Length > 0 ? Str(i, "fullname") : inv.Name;
                inv.Status = inv.Status == 1 ? 1 : 0;
                inv.Updated = Now();
                var to = type == "email" ? UserByEmail(id) : null;
                if (to != null)
                    AddNote(to, "invite", u.Fullname + " invited you to connect.", new { uid = u.Uid, email = u.Email, fullname = u.Fullname });
                else if (type == "email")
                    SendMail(id, "invite", u.Fullname + " invites you to Zalmeto.");
            }
            return Ok(new { });
        }

        private static bool StatusMatches(Invitation i, Req r)
        {
            var s = r.Q("status");
            int n;
            return s.Length == 0 || s == "all" || s == InviteStatus[i.Status] || (int.TryParse(s, out n) && (n == i.Status || n == 3));
        }

        private Reply SentInvites(Req r)
        {
            var contacts = _invitations.Where(i => i.From == r.User.Uid && StatusMatches(i, r)).Select(i =>
            {
                var to = i.InvType == "email" ? UserByEmail(i.InvId) : null;
                return new
                {
                    contactInfo = i.InvId, contactName = i.Name ?? (to != null ? to.Fullname : ""), status = i.Status,
                    updateTime = DateText(i.Updated), uid = to != null ? to.Uid : null, identityType = i.InvType
                };
            });
            return Ok(new { contacts = contacts.ToList() });
        }

        private List<Invitation> ReceivedBy(User u)
        {
            return _invitations.Where(i => i.InvType == "email" && i.InvId == u.Email).ToList();
        }

        private Reply ReceivedInvites(Req r)
        {
            long after;
            if (!long.TryParse(r.Q("after"), NumberStyles.Integer, Inv, out after))
                after = long.MinValue;
            var contacts = ReceivedBy(r.User).Where(i => StatusMatches(i, r) && i.Updated > after).Select(i =>
            {
                var from = UserById(i.From);
                return new
                {
                    contactInfo = from.Email, contactName = from.Fullname, status = i.Status, updateTime = DateText(i.Updated),
                    uid = from.Uid, identityType = "email"
                };
            });
            return Ok(new { contacts = contacts.ToList() });
        }

        // {"accept"|"ignore":[{"invId": the inviter's email or uid, "invType"}]}
        private Reply AnswerInvites(Req r)
        {
            var u = r.User;
            var j = r.Json();
            var found = 0;
            foreach (var answer in new[] { "accept", "ignore" })
            {
                foreach (var a in (j[answer] as JArray) ?? new JArray())
                {
                    var id = Str(a, "invId").Trim();
                    foreach (var inv in ReceivedBy(u).Where(i => i.From == id || string.Equals(UserById(i.From).Email, id, StringComparison.OrdinalIgnoreCase)))
                    {
                        found++;
                        inv.Updated = Now();
                        inv.Status = answer == "accept" ? 1 : 2;
                        if (answer != "accept")
                            continue;
                        var from = UserById(inv.From);
                        _connections.Add(Pair(u.Uid, from.Uid));
                        AddNote(from, "invite_accepted", u.Fullname + " accepted your invitation.", new { uid = u.Uid, email = u.Email, fullname = u.Fullname });
                    }
                }
            }
            return found == 0 ? Fail(404, "No such invitation.") : Ok(new { updated = found });
        }

        private Reply Verify(Req r)
        {
            var users = new List<object>();
            foreach (var c in (r.Json()["candidates"] as JArray) ?? new JArray())
            {
                var user = Str(c, "identityType") == "facebook" ? null : UserByEmail(Str(c, "id"));
                if (user != null)
                    users.Add(UserJson(user));
            }
            return Ok(new { users = users });
        }

        private Reply ZalmetoContacts(Req r)
        {
            var u = r.User;
            var contacts = Friends(u).Select(f =>
            {
                var shares = Between(u, f, null);
                return new
                {
                    id = f.Uid, name = f.Fullname, type = "bririro", email = f.Email, contactInfo = f.Email, owner = u.Uid,
                    lastShared = shares.Count == 0 ? "" : Text(shares.Max(s => s.Time)), totalRows = 1,
                    photoCount = shares.Sum(s => s.Pids.Count), newCount = 0, currentPage = 1, currentRows = 1, pageSize = 1, totalPages = 1
                };
            });
            return Ok(contacts.ToList());
        }

        // People u knows (friends, invited, shared with) whose accounts were made after signupAfter.
        private Reply NewContacts(Req r)
        {
            long after;
            long.TryParse(r.Q("signupAfter"), NumberStyles.Integer, Inv, out after);
            var u = r.User;
            var emails = new HashSet<string>(_invitations.Where(i => i.From == u.Uid).Select(i => i.InvId));
            emails.UnionWith(_shares.Where(s => s.Sender == u.Uid).SelectMany(s => s.Recipients.Select(x => x.Email)));
            emails.UnionWith(Friends(u).Select(f => f.Email));
            var contacts = _users.Where(x => x != u && emails.Contains(x.Email) && x.Created > after).Select(x => new { fullname = x.Fullname, email = x.Email });
            return Ok(new { contacts = contacts.ToList() });
        }

        private Reply SetNoteStatus(Req r)
        {
            int status;
            var n = _notes.FirstOrDefault(x => x.Id == r.Arg("id") && x.Owner == r.User.Uid);
            if (n == null)
                return Fail(404, "No such notification.");
            if (!int.TryParse(r.Arg("status"), out status) || status < 0 || status > 2)
                return Fail(400, "status must be 0, 1 or 2.");
            n.Status = status;
            return Ok(new { id = n.Id, status = n.Status });
        }
    }
}
