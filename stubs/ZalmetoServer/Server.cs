// Stand-in for the Zalmeto web service (Zalmeto and Zeus base URLs) and the S3 upload target:
// the HttpListener, routing, the JSON envelope and the session cookie.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZalmetoServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: mono ZalmetoServer.exe <port> [latestAppVersion [critical]]");
                return 2;
            }
            var server = new Server(port, args.Length > 1 ? args[1] : null, args.Length > 2 && args[2] == "critical");
            server.Start();
            Console.WriteLine("ZalmetoServer " + server.ZalmetoUrl);
            Console.WriteLine("ZeusServer " + server.ZeusUrl);
            new ManualResetEvent(false).WaitOne();
            return 0;
        }
    }

    public class Reply
    {
        public int Status = 200;
        public int Code = 200;
        public string Message = "OK";
        public object Result;
        public byte[] Raw;
        public string ContentType;
        public string ETag;
        public string Location;
    }

    public class Req
    {
        public string Method;
        public string Path;
        public byte[] Body;
        public NameValueCollection Headers;
        public Dictionary<string, string> Query;
        public Dictionary<string, string> Args = new Dictionary<string, string>();
        public string Session;
        public string NewSession;
        public User User;
        private Dictionary<string, string> _form;

        public string Q(string name)
        {
            string v;
            return Query.TryGetValue(name, out v) ? v : "";
        }

        public string Arg(string name)
        {
            string v;
            return Args.TryGetValue(name, out v) ? v : "";
        }

        public Dictionary<string, string> Form()
        {
            return _form ?? (_form = Server.ParseQuery(Encoding.UTF8.GetString(Body)));
        }

        public string F(string name)
        {
            string v;
            return Form().TryGetValue(name, out v) ? v ?? "" : "";
        }

        public JObject Json()
        {
            try
            {
                return JObject.Parse(Encoding.UTF8.GetString(Body));
            }
            catch (JsonException)
            {
                return new JObject();
            }
        }
    }

    public partial class Server : IDisposable
    {
        public const string Bucket = "zalmeto";
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private class Route
        {
            public string Method;
            public string[] Parts;
            public bool Auth;
            public Func<Req, Reply> Handler;
        }

        private readonly object _lock = new object();
        private readonly List<Route> _routes = new List<Route>();
        private HttpListener _listener;
        private int _nextId;

        // critical: the latest version is a must-upgrade.
        public Server(int port, string latestVersion = null, bool critical = false)
        {
            Port = port;
            LatestVersion = latestVersion;
            Critical = critical;
            AddAccountRoutes();
            AddPhotoRoutes();
            AddShareRoutes();
            AddContactRoutes();
            AddS3Routes();
        }

        public int Port { get; private set; }
        public string LatestVersion { get; private set; }
        public bool Critical { get; private set; }
        public string ZalmetoUrl { get { return "http://127.0.0.1:" + Port + "/"; } }
        public string ZeusUrl { get { return ZalmetoUrl + "zeus/"; } }

        public static int FindFreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Start()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(ZalmetoUrl);
            listener.Start();
            _listener = listener;
            new Thread(() => Loop(listener)) { IsBackground = true, Name = "ZalmetoServer" }.Start();
        }

        public void Stop()
        {
            var listener = _listener;
            _listener = null;
            if (listener != null)
                listener.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        private void Loop(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            Reply reply;
            try
            {
                var req = ReadRequest(ctx.Request);
                reply = Dispatch(req);
                if (req.NewSession != null)
                    ctx.Response.AddHeader("Set-Cookie", "session=" + req.NewSession + "; Path=/");
            }
            catch (Exception e)
            {
                reply = Fail(500, e.Message);
            }
            try
            {
                Write(ctx.Response, reply);
            }
            catch (Exception)
            {
            }
        }

        private static Req ReadRequest(HttpListenerRequest hr)
        {
            var raw = hr.RawUrl ?? "/";
            var q = raw.IndexOf('?');
            var req = new Req
            {
                Method = hr.HttpMethod.ToUpperInvariant(),
                Path = Regex.Replace(q < 0 ? raw : raw.Substring(0, q), "/{2,}", "/").Trim('/'),
                Query = ParseQuery(q < 0 ? "" : raw.Substring(q + 1)),
                Headers = hr.Headers
            };
            using (var ms = new MemoryStream())
            {
                if (hr.HasEntityBody)
                    hr.InputStream.CopyTo(ms);
                req.Body = ms.ToArray();
            }
            foreach (var part in (hr.Headers["Cookie"] ?? "").Split(';'))
            {
                var kv = part.Trim();
                if (kv.StartsWith("session=", StringComparison.Ordinal))
                    req.Session = kv.Substring(8);
            }
            return req;
        }

        private Reply Dispatch(Req req)
        {
            var segs = req.Path.Split('/');
            foreach (var route in _routes)
            {
                Dictionary<string, string> args;
                if (route.Method != req.Method || (args = Match(route.Parts, segs)) == null)
                    continue;
                req.Args = args;
                lock (_lock)
                {
                    User user;
                    if (req.Session != null && _sessions.TryGetValue(req.Session, out user))
                    {
                        req.User = user;
                        user.LastActivity = Now();
                    }
                    if (route.Auth && req.User == null)
                        return Fail(403, "Please sign in again.");
                    return route.Handler(req);
                }
            }
            return Fail(404, "No such call: " + req.Method + " /" + req.Path);
        }

        // Pattern segments: literal, "pre{name}suf" (one segment) or "{*name}" (the rest).
        private static Dictionary<string, string> Match(string[] parts, string[] segs)
        {
            var args = new Dictionary<string, string>();
            for (int i = 0; i < parts.Length; i++)
            {
                var p = parts[i];
                if (p.StartsWith("{*", StringComparison.Ordinal))
                {
                    if (i >= segs.Length)
                        return null;
                    args[p.Substring(2, p.Length - 3)] = string.Join("/", segs.Skip(i).Select(Uri.UnescapeDataString));
                    return args;
                }
                if (i >= segs.Length)
                    return null;
                var open = p.IndexOf('{');
                if (open < 0)
                {
                    if (p != segs[i])
                        return null;
                    continue;
                }
                var close = p.IndexOf('}');
                string pre = p.Substring(0, open), suf = p.Substring(close + 1), s = segs[i];
                if (s.Length <= pre.Length + suf.Length || !s.StartsWith(pre, StringComparison.Ordinal) || !s.EndsWith(suf, StringComparison.Ordinal))
                    return null;
                args[p.Substring(open + 1, close - open - 1)] = Uri.UnescapeDataString(s.Substring(pre.Length, s.Length - pre.Length - suf.Length));
            }
            return parts.Length == segs.Length ? args : null;
        }

        private static void Write(HttpListenerResponse resp, Reply r)
        {
            byte[] bytes;
            if (r.Raw != null)
            {
                bytes = r.Raw;
                resp.ContentType = r.ContentType ?? "application/octet-stream";
            }
            else
            {
                var envelope = new Dictionary<string, object> { { "code", r.Code }, { "message", r.Message }, { "result", r.Result ?? new object() } };
                bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(envelope));
                resp.ContentType = "application/json; charset=utf-8";
            }
            resp.StatusCode = r.Status;
            if (r.ETag != null)
                resp.AddHeader("ETag", r.ETag);
            if (r.Location != null)
                resp.AddHeader("Location", r.Location);
            resp.ContentLength64 = bytes.Length;
            resp.OutputStream.Write(bytes, 0, bytes.Length);
            resp.Close();
        }

        private void Add(string method, string pattern, bool auth, Func<Req, Reply> handler)
        {
            _routes.Add(new Route { Method = method, Parts = pattern.Split('/'), Auth = auth, Handler = handler });
        }

        private static Reply Ok(object result)
        {
            return new Reply { Result = result };
        }

        private static Reply Fail(int code, string message, object result = null)
        {
            return new Reply { Code = code, Message = message, Result = result };
        }

        public static Dictionary<string, string> ParseQuery(string s)
        {
            var d = new Dictionary<string, string>();
            foreach (var pair in s.Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                var eq = pair.IndexOf('=');
                var k = Unescape(eq < 0 ? pair : pair.Substring(0, eq));
                d[k] = eq < 0 ? "" : Unescape(pair.Substring(eq + 1));
            }
            return d;
        }

        private static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        private string NewId(string prefix)
        {
            return prefix + (++_nextId).ToString(Inv);
        }

        private static long Now()
        {
            return (long)(DateTime.UtcNow - Epoch).TotalSeconds;
        }

        private static DateTime FromUnix(long seconds)
        {
            return Epoch.AddSeconds(seconds);
        }

        private static string Day(long seconds)
        {
            return FromUnix(seconds).ToString("yyyyMMdd", Inv);
        }

        private static string DateText(long seconds)
        {
            return FromUnix(seconds).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", Inv);
        }

        private static string Text(long n)
        {
            return n.ToString(Inv);
        }

        private static string Str(JToken j, string name)
        {
            var o = j as JObject;
            var t = o == null ? null : o[name];
            return t == null || t.Type == JTokenType.Null ? "" : t.Type == JTokenType.Date ? Text(ToUnix(t)) : t.ToString();
        }

        private static long Long(JToken j, string name)
        {
            long n;
            double d;
            var s = Str(j, name);
            return long.TryParse(s, NumberStyles.Integer, Inv, out n) ? n : double.TryParse(s, NumberStyles.Float, Inv, out d) ? (long)d : 0;
        }

        // Dates in uploaded JSON: Unix seconds as a number or string, or a date string.
        private static long ToUnix(JToken t)
        {
            long n;
            DateTime d;
            if (t == null || t.Type == JTokenType.Null)
                return 0;
            if (t.Type == JTokenType.Integer || t.Type == JTokenType.Float)
                return (long)t.Value<double>();
            if (t.Type == JTokenType.Date)
                return (long)(t.Value<DateTime>().ToUniversalTime() - Epoch).TotalSeconds;
            var s = t.ToString();
            if (long.TryParse(s, NumberStyles.Integer, Inv, out n))
                return n;
            return DateTime.TryParse(s, Inv, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d) ? (long)(d - Epoch).TotalSeconds : 0;
        }

        private static List<string> SplitList(string s)
        {
            return s.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).Distinct().ToList();
        }

        private static List<T> Page<T>(IEnumerable<T> all, string size, string page)
        {
            int s, p;
            var list = all.ToList();
            if (!int.TryParse(size, out s) || s <= 0)
                return list;
            if (!int.TryParse(page, out p) || p < 1)
                p = 1;
            return list.Skip((p - 1) * s).Take(s).ToList();
        }
    }
}
