// Stand-in for the vendor's API, CRM and onboarding servers, which can't be had. It answers what
// the app's Api.cs and Crm/CrmApi.cs send, keeps its state in memory and listens on 127.0.0.1 only.
// Mail can't be sent: verification and password-reset links are written to the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace ApiServer
{
    public class StandInServer : IDisposable
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss 'UTC'";

        class Account
        {
            public long Id;
            public string Email, Password, CountryCode = "DE", PartnerId, Campaign, VerifyToken, ResetToken;
            public bool IsVerified, IsPremium, Paid;
            public DateTime? PremiumExpiresAt, PaidPremiumExpiresAt;
        }

        class Device
        {
            public string Uuid, Token, InstallId;
            public Account Account;
        }

        readonly object gate = new object();
        readonly JavaScriptSerializer json = new JavaScriptSerializer();
        readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Device> devices = new Dictionary<string, Device>();
        readonly List<string> requests = new List<string>();
        readonly Dictionary<string, Dictionary<string, string>> lastParameters = new Dictionary<string, Dictionary<string, string>>();
        readonly object locations;
        HttpListener listener;
        Thread thread;
        long nextId = 1000;

        /// <summary>Port 0 picks a free port; Port tells which.</summary>
        public StandInServer(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            locations = json.DeserializeObject(ResourceText("locations.json"));
        }

        public int Port { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }
        public int InstallPings { get; private set; }
        public int ActivityPings { get; private set; }

        /// <summary>"METHOD /path" of every request so far, in order.</summary>
        public string[] Requests { get { lock (gate) return requests.ToArray(); } }

        /// <summary>Query and form parameters of the last request to a path such as "/crm", or null.</summary>
        public IDictionary<string, string> LastParameters(string path)
        {
            lock (gate)
            {
                Dictionary<string, string> p;
                return lastParameters.TryGetValue(path, out p) ? new Dictionary<string, string>(p) : null;
            }
        }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true, Name = "StandInServer" };
            thread.Start();
        }

        public void Stop()
        {
            var l = listener;
            listener = null;
            if (l != null) l.Close();
            if (thread != null) thread.Join(2000);
        }

        public void Dispose() { Stop(); }

        /// <summary>Makes an account premium until now + days; paid, or a trial (no paid expiry) when paid is false.</summary>
        public void MakePremium(string email, double days = 30, bool paid = true)
        {
            lock (gate)
            {
                var a = Find(email);
                var until = Now().AddDays(days);
                a.IsPremium = true;
                a.Paid = paid;
                a.PremiumExpiresAt = until;
                a.PaidPremiumExpiresAt = paid ? until : (DateTime?)null;
            }
        }

        public void MakeVerified(string email) { lock (gate) Find(email).IsVerified = true; }

        public string VerificationLink(string email) { lock (gate) return BaseUrl + "/v2/account/verify?token=" + Find(email).VerifyToken; }

        /// <summary>The user object as the API sends it, or null for an unknown e-mail.</summary>
        public IDictionary<string, object> GetUser(string email)
        {
            lock (gate)
            {
                Account a;
                return accounts.TryGetValue(email ?? "", out a) ? UserJson(a) : null;
            }
        }

        Account Find(string email)
        {
            Account a;
            if (!accounts.TryGetValue(email ?? "", out a)) throw new ArgumentException("no account for " + email);
            return a;
        }

        static DateTime Now()
        {
            var n = DateTime.UtcNow;
            return new DateTime(n.Year, n.Month, n.Day, n.Hour, n.Minute, n.Second, DateTimeKind.Utc);
        }

        static object Date(DateTime? d) { return d.HasValue ? d.Value.ToString(DateFormat) : null; }

        Dictionary<string, object> UserJson(Account a)
        {
            // Premium only while its date is still ahead.
            bool premium = a.IsPremium && a.PremiumExpiresAt > Now();
            return new Dictionary<string, object> {
                { "id", a.Id }, { "email", a.Email }, { "country_code", a.CountryCode },
                { "account_type", premium ? "premium" : "free" },
                { "is_premium", premium }, { "is_verified", a.IsVerified }, { "is_anonymous", false },
                { "connected", false }, { "has_recurring_subscription", premium && a.Paid },
                { "paid_premium_expires_at", Date(a.PaidPremiumExpiresAt) },
                { "premium_expires_at", Date(a.PremiumExpiresAt) },
                { "server_time", Date(Now()) },
                { "subscription", premium && a.Paid ? new Dictionary<string, object> { { "sku", "norvonia_premium_1m" } } : null },
                { "partner_id", a.PartnerId }
            };
        }

        static Dictionary<string, object> DeviceJson(Device d)
        {
            return new Dictionary<string, object> { { "uuid", d.Uuid }, { "token", d.Token }, { "install_id", d.InstallId } };
        }

        Device NewDevice(Account a, string installId)
        {
            var d = new Device { Uuid = Guid.NewGuid().ToString(), Token = Guid.NewGuid().ToString("N"), InstallId = installId, Account = a };
            devices[d.Uuid] = d;
            return d;
        }

        Device DeviceAuth(Dictionary<string, string> p)
        {
            Device d;
            if (Get(p, "auth_method") == "device" && devices.TryGetValue(Get(p, "auth_id") ?? "", out d) && d.Token == Get(p, "auth_secret"))
                return d;
            return null;
        }

        static string Get(Dictionary<string, string> p, string key)
        {
            string v;
            return p.TryGetValue(key, out v) ? v : null;
        }

        static string ResourceText(string name) { return Encoding.UTF8.GetString(Resource(name)); }

        static byte[] Resource(string name)
        {
            using (var s = typeof(StandInServer).Assembly.GetManifestResourceStream("ApiServer." + name))
            using (var m = new MemoryStream())
            {
                s.CopyTo(m);
                return m.ToArray();
            }
        }

        void Loop()
        {
            while (true)
            {
                var l = listener;
                if (l == null) return;
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch (Exception) { if (listener == null) return; continue; }
                try { Handle(ctx); }
                catch (Exception e)
                {
                    Console.WriteLine("[stand-in] error: " + e);
                    try { Reply(ctx, 500, new Dictionary<string, object> { { "errors", new[] { "errors.internal" } } }); } catch (Exception) { }
                }
            }
        }

        static void Parse(string s, Dictionary<string, string> into)
        {
            foreach (var pair in (s ?? "").Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                var k = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                into[k] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
        }

        void Reply(HttpListenerContext ctx, int status, object body)
        {
            Send(ctx, status, "application/json; charset=utf-8", body == null ? null : Encoding.UTF8.GetBytes(json.Serialize(body)));
        }

        static void Send(HttpListenerContext ctx, int status, string contentType, byte[] body)
        {
            var r = ctx.Response;
            r.StatusCode = status;
            if (body != null && status != 204)
            {
                r.ContentType = contentType;
                r.ContentLength64 = body.Length;
                r.OutputStream.Write(body, 0, body.Length);
            }
            r.Close();
        }

        static Dictionary<string, object> Errors(params string[] keys)
        {
            return new Dictionary<string, object> { { "errors", keys } };
        }

        void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var raw = req.RawUrl;
            int q = raw.IndexOf('?');
            var path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q));
            if (path.Length > 1) path = path.TrimEnd('/');
            var p = new Dictionary<string, string>();
            Parse(q < 0 ? "" : raw.Substring(q + 1), p);
            if (req.HasEntityBody && (req.ContentType ?? "").StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                using (var rd = new StreamReader(req.InputStream, Encoding.UTF8))
                    Parse(rd.ReadToEnd(), p);
            var method = req.HttpMethod.ToUpperInvariant();
            string body;
            int status;
            lock (gate)
            {
                requests.Add(method + " " + path);
                lastParameters[path] = p;
                status = Route(ctx, method, path, p, out body);
            }
            if (status != 0)
                Send(ctx, status, "application/json; charset=utf-8", body == null ? null : Encoding.UTF8.GetBytes(body));
        }

        /// <summary>Returns the status and JSON body, or 0 when it has already replied itself.</summary>
        int Route(HttpListenerContext ctx, string method, string path, Dictionary<string, string> p, out string body)
        {
            body = null;
            Func<object, string> js = o => json.Serialize(o);
            Device dev;
            Account acc;

            if (method == "GET" && path == "/onboarding/onboarding.html")
            {
                Send(ctx, 200, "text/html; charset=utf-8", Resource("onboarding.html"));
                return 0;
            }
            if (method == "GET" && path == "/releases/RELEASES")
            {
                Send(ctx, 200, "text/plain; charset=utf-8", Resource("RELEASES"));
                return 0;
            }
            if (method == "GET" && path == "/crm/popup.png")
            {
                Send(ctx, 200, "image/png", Resource("popup.png"));
                return 0;
            }
            if (method == "GET" && path == "/crm")
            {
                body = ResourceText("crm.json").Replace("{BASE}", BaseUrl);
                return 200;
            }

            if (method == "POST" && path == "/v2/account")
            {
                var email = (Get(p, "email") ?? "").Trim();
                var errors = new List<string>();
                if (!email.Contains("@")) errors.Add("errors.user.email.must_be_valid");
                if (string.IsNullOrEmpty(Get(p, "password"))) errors.Add("errors.user.password.must_be_present");
                if (errors.Count == 0 && accounts.ContainsKey(email)) errors.Add("errors.user.email.taken");
                if (errors.Count > 0) { body = js(Errors(errors.ToArray())); return 403; }
                acc = new Account { Id = nextId++, Email = email, Password = p["password"], Campaign = Get(p, "campaign"), VerifyToken = Guid.NewGuid().ToString("N") };
                accounts[email] = acc;
                dev = NewDevice(acc, Get(p, "install_id"));
                Console.WriteLine("[stand-in] verification link for " + email + ": " + BaseUrl + "/v2/account/verify?token=" + acc.VerifyToken);
                body = js(new Dictionary<string, object> { { "user", UserJson(acc) }, { "device", DeviceJson(dev) } });
                return 201;
            }
            if (method == "PATCH" && path == "/v2/account")
            {
                if ((dev = DeviceAuth(p)) == null) { body = js(Errors("errors.auth.invalid_credential")); return 403; }
                if (p.ContainsKey("partner_id")) dev.Account.PartnerId = p["partner_id"];
                body = js(new Dictionary<string, object> { { "user", UserJson(dev.Account) } });
                return 200;
            }
            if (method == "POST" && path == "/v2/account/password_reset")
            {
                if (!accounts.TryGetValue(Get(p, "email") ?? "", out acc)) { body = js(Errors("errors.user.email.not_found")); return 404; }
                acc.ResetToken = Guid.NewGuid().ToString("N");
                Console.WriteLine("[stand-in] password reset link for " + acc.Email + ": " + BaseUrl + "/v2/account/reset?token=" + acc.ResetToken);
                return 204;
            }
            if (path == "/v2/account/reset" && (method == "GET" || method == "POST"))
            {
                var token = Get(p, "token") ?? "";
                acc = accounts.Values.FirstOrDefault(a => a.ResetToken != null && a.ResetToken == token);
                if (acc == null) { body = js(Errors("errors.token.invalid")); return 404; }
                if (method == "GET")
                {
                    Send(ctx, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(
                        "<!DOCTYPE html><title>Stand-in password reset</title><form method=post><input type=hidden name=token value=" + token +
                        "><p>New password for " + WebUtility.HtmlEncode(acc.Email) + ": <input type=password name=password> <button>Set</button></form>"));
                    return 0;
                }
                if (string.IsNullOrEmpty(Get(p, "password"))) { body = js(Errors("errors.user.password.must_be_present")); return 403; }
                acc.Password = p["password"];
                acc.ResetToken = null;
                Send(ctx, 200, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Password changed."));
                return 0;
            }
            if (method == "GET" && path == "/v2/account/verify")
            {
                var token = Get(p, "token") ?? "";
                acc = accounts.Values.FirstOrDefault(a => a.VerifyToken == token);
                if (acc == null) { body = js(Errors("errors.token.invalid")); return 404; }
                acc.IsVerified = true;
                Send(ctx, 200, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("E-mail address " + acc.Email + " verified."));
                return 0;
            }
            if (method == "POST" && path == "/v2/account/confirmations")
            {
                if ((dev = DeviceAuth(p)) == null) { body = js(Errors("errors.auth.invalid_credential")); return 403; }
                Console.WriteLine("[stand-in] verification link for " + dev.Account.Email + ": " + BaseUrl + "/v2/account/verify?token=" + dev.Account.VerifyToken);
                body = "{}";
                return 201;
            }

            if (method == "POST" && path == "/v2/devices")
            {
                if (Get(p, "auth_method") != "user" || !accounts.TryGetValue(Get(p, "auth_id") ?? "", out acc) || acc.Password != Get(p, "auth_secret"))
                { body = js(Errors("errors.auth.invalid_credential")); return 403; }
                dev = NewDevice(acc, Get(p, "install_id"));
                body = js(new Dictionary<string, object> { { "user", UserJson(acc) }, { "device", DeviceJson(dev) }, { "locations", locations } });
                return 201;
            }
            if (method == "GET" && path.StartsWith("/v2/devices/"))
            {
                if (!p.ContainsKey("auth_method")) { ActivityPings++; return 204; }
                if ((dev = DeviceAuth(p)) == null) { body = js(Errors("errors.auth.invalid_credential")); return 403; }
                body = js(new Dictionary<string, object> { { "user", UserJson(dev.Account) }, { "device", DeviceJson(dev) }, { "locations", locations } });
                return 200;
            }
            if (method == "GET" && path == "/v2/locations")
            {
                if (DeviceAuth(p) == null) { body = js(Errors("errors.auth.invalid_credential")); return 403; }
                body = js(new Dictionary<string, object> { { "locations", locations } });
                return 200;
            }
            if (method == "GET" && path == "/v2/products")
            {
                body = ResourceText("products.json");
                return 200;
            }
            if (method == "GET" && path == "/v2/ips/mine")
            {
                body = js(new Dictionary<string, object> { { "ip", ctx.Request.RemoteEndPoint.Address.ToString() } });
                return 200;
            }
            if (method == "GET" && path == "/v2/et/install/download")
            {
                InstallPings++;
                return 204;
            }
            body = js(Errors("errors.not_found"));
            return 404;
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8731;
            var server = new StandInServer(port);
            server.Start();
            Console.WriteLine("[stand-in] API, CRM and onboarding stand-in listening on " + server.BaseUrl + " (API base " + server.BaseUrl + "/v2)");
            // Runs until the process is ended; standard input is not read, so it also runs in the background.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
