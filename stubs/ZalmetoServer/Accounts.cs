// Stand-in for the Zalmeto web service: accounts, sign-in with password or token, profile, flags,
// password reset, the Facebook sign-in page, the version check and the installer it offers, the analytics summary
// and the plain pages the client opens in the browser (terms, privacy, the site's root).
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace ZalmetoServer
{
    public partial class Server
    {
        private const string FacebookEmail = "facebook.user@example.com";

        private void AddAccountRoutes()
        {
            Add("POST", "cf/user/register.json", false, Register);
            Add("POST", "cf/v1/user/openphoto/login.json", false, Login);
            Add("GET", "cf/user/accountinfo.json", true, Profile);
            Add("GET", "user/profile.json", true, Profile);
            Add("GET", "cf/user/marketing/status.json", true, r => Ok(new { acceptMarketing = r.User.Marketing }));
            Add("POST", "cf/user/marketing/update.json", true, r => SetFlag(r, "acceptMarketing"));
            Add("POST", "cf/user/autobackup/update.json", true, r => SetFlag(r, "autobackup"));
            Add("POST", "v2/user/password/request.json", false, ResetPassword);
            Add("GET", "cf/user/openphoto/loginwithfacebook", false, FacebookLogin);
            Add("GET", "cf/user/openphoto/loginandjump.json", false, LoginAndJump);
            Add("GET", "cf/user/openphoto/loginwithfacebook/done", false, r => Page("Signed in", "You are signed in to Zalmeto with Facebook."));
            Add("GET", "cf/appversion/checkVersionStatus.json", false, CheckVersion);
            Add("GET", "download/Zalmeto-{version}.exe", false, r => r.Arg("version") != LatestVersion ? new Reply { Status = 404, Raw = new byte[0] }
                : new Reply { Raw = Encoding.UTF8.GetBytes("Zalmeto " + LatestVersion + " installer") });
            Add("GET", "cf/tos", false, r => Page("Terms of Service", "This Zalmeto service keeps what you send it in memory until it stops."));
            Add("GET", "cf/privacy", false, r => Page("Privacy Policy", "Your photos, contacts and account stay in this service's memory on this machine."));
            Add("GET", "", false, r => Page("Zalmeto", "Zalmeto indexes the photos on your computer, backs them up and shares them with your friends."));
            Add("POST", "analytics.json", true, Analytics);
        }

        // The failure LoginResult reads: fail_type maps to LoginFailType; a null prompt lets the client show its own text.
        private static Reply LoginFail(int code, string message, string failType)
        {
            return Fail(code, message, new { fail_type = failType, prompt_message = (string)null, download_link = (string)null });
        }

        private Reply Register(Req r)
        {
            var email = r.F("email").Trim().ToLowerInvariant();
            var password = r.F("password");
            if (email.IndexOf('@') < 1 || password.Length == 0)
                return LoginFail(400, "An email address and a password are required.", "INCORRECT_CREDENTIAL");
            if (UserByEmail(email) != null)
                return LoginFail(409, "An account already exists for this email address.", "FORBID_CREATE_NEW_ACCOUNT");
            var user = new User
            {
                Uid = NewId("u"),
                Email = email,
                Password = password,
                Fullname = r.F("fullname").Length > 0 ? r.F("fullname") : email,
                Marketing = r.F("acceptMarketing") == "1" ? 1 : 0,
                Refer = r.F("refer"),
                Created = Now()
            };
            _users.Add(user);
            foreach (var inv in _invitations.Where(i => i.InvType == "email" && i.InvId == email && i.Status == 0))
            {
                var from = UserById(inv.From);
                AddNote(user, "invite", from.Fullname + " invited you to connect.", new { uid = from.Uid, email = from.Email, fullname = from.Fullname });
            }
            return SignIn(r, user, NewToken());
        }

        private Reply Login(Req r)
        {
            User user;
            if (r.Form().ContainsKey("token"))
            {
                var token = r.F("token");
                if (!_tokens.TryGetValue(token, out user))
                    return LoginFail(401, "The sign-in token is not valid.", "INCORRECT_CREDENTIAL");
                return SignIn(r, user, token);
            }
            user = UserByEmail(r.F("email"));
            if (user == null || user.Password != r.F("password"))
                return LoginFail(401, "The email address or password is incorrect.", "INCORRECT_CREDENTIAL");
            return SignIn(r, user, NewToken());
        }

        // A sign-in token is base64 of JSON naming the account's type, as the client reads the token that the
        // Facebook sign-in page hands it.
        private static string NewToken()
        {
            var token = new { token = new { token_user = new { accounttype = "zalmeto", newaccount = "1" } }, id = Guid.NewGuid().ToString("N") };
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(token)));
        }

        // No Facebook is reachable from here: the page signs in this service's own Facebook account (made on first
        // use) and ends on an address whose query carries the Zalmeto token and session, as the real page does.
        private Reply FacebookLogin(Req r)
        {
            var user = UserByEmail(FacebookEmail);
            if (user == null)
                _users.Add(user = new User { Uid = NewId("u"), Email = FacebookEmail, Fullname = "Facebook User", Refer = r.Q("refer"), Created = Now() });
            var token = NewToken();
            SignIn(r, user, token);
            var done = "cf/user/openphoto/loginwithfacebook/done?token=" + Uri.EscapeDataString(token) + "&sessionid=" + r.NewSession;
            return new Reply { Status = 302, Location = ZalmetoUrl + done, Raw = new byte[0] };
        }

        // The browser is signed in with the client's token and sent on to the page named by r.
        private Reply LoginAndJump(Req r)
        {
            User user;
            if (!_tokens.TryGetValue(r.Q("token"), out user))
                return Fail(401, "The sign-in token is not valid.");
            SignIn(r, user, r.Q("token"));
            return new Reply { Status = 302, Location = r.Q("r"), Raw = new byte[0] };
        }

        private static Reply Page(string title, string text)
        {
            var html = "<html><head><title>" + title + "</title></head><body><h1>" + title + "</h1><p>" + text + "</p></body></html>";
            return new Reply { Raw = Encoding.UTF8.GetBytes(html), ContentType = "text/html; charset=utf-8" };
        }

        // Ends every session, as the real service does when they expire: calls answer 403 until signed in again.
        public void ExpireSessions()
        {
            lock (_lock)
                _sessions.Clear();
        }

        // Every account here is a Zeus account, so "newaccount" is always set (the client turns Zeus calls off without it).
        private Reply SignIn(Req r, User user, string token)
        {
            _tokens[token] = user;
            r.NewSession = Guid.NewGuid().ToString("N");
            _sessions[r.NewSession] = user;
            user.Sessions++;
            user.LastActivity = Now();
            return Ok(new { token = token, email = user.Email, newaccount = "1" });
        }

        private Reply Profile(Req r)
        {
            var u = r.User;
            var mine = Mine(u).ToList();
            return Ok(new
            {
                userid = u.Uid, email = u.Email, name = u.Fullname, fullname = u.Fullname, plan_id = "free_account",
                quota = 5L << 30, used_space = mine.Sum(p => p.Size), photos = mine.Count
            });
        }

        private Reply SetFlag(Req r, string name)
        {
            var v = r.F(name);
            if (v != "0" && v != "1")
                return Fail(400, name + " must be 0 or 1.");
            if (name == "autobackup")
                r.User.AutoBackup = v == "1" ? 1 : 0;
            else
                r.User.Marketing = v == "1" ? 1 : 0;
            return Ok(new { });
        }

        private Reply ResetPassword(Req r)
        {
            var user = UserByEmail(r.F("email"));
            if (user == null)
                return Fail(404, "The email address provided does not match the registered email for this site.", false);
            SendMail(user.Email, "password-reset", "Reset the password of your Zalmeto account " + user.Email + ".");
            return new Reply { Message = "An email to reset your password has been sent.", Result = true };
        }

        private Reply CheckVersion(Req r)
        {
            var newer = LatestVersion != null && CompareVersions(LatestVersion, r.Q("app_ver")) > 0;
            var prompt = newer ? "Zalmeto " + LatestVersion + " is available." : "";
            var link = newer ? ZalmetoUrl + "download/Zalmeto-" + LatestVersion + ".exe" : "";
            return Ok(new
            {
                hasnewversion = new { hasnew = newer ? "true" : "false", prompt_message = prompt, download_link = link },
                mustupgrade = new { must = newer && Critical ? "true" : "false", prompt_message = prompt, download_link = link }
            });
        }

        public static int CompareVersions(string a, string b)
        {
            var pa = VersionParts(a);
            var pb = VersionParts(b);
            for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
            {
                var c = (i < pa.Length ? pa[i] : 0).CompareTo(i < pb.Length ? pb[i] : 0);
                if (c != 0)
                    return c;
            }
            return 0;
        }

        private static long[] VersionParts(string v)
        {
            return (v ?? "").Split('.').Select(s =>
            {
                long n;
                return long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out n) ? n : 0;
            }).ToArray();
        }

        private Reply Analytics(Req r)
        {
            var u = r.User;
            if (r.F("userid").Length > 0 && r.F("userid") != u.Uid)
                return Fail(400, "userid is not the signed-in user.");
            if (r.F("isnewsession") == "1")
                u.Sessions++;
            var sent = _shares.Count(s => s.Sender == u.Uid);
            var received = _shares.Count(s => s.Recipients.Any(x => x.Accepted && x.Uid == u.Uid));
            return Ok(new
            {
                account_age = Text((Now() - u.Created) / 86400), total_sessions = Text(u.Sessions),
                last_activity = Text(u.LastActivity), total_connections = Text(Connected(u).Count),
                total_shares_sent = Text(sent), total_shares_received = Text(received),
                total_shares_sent_and_received = Text(sent + received), campaign_source = u.Refer ?? ""
            });
        }
    }
}
