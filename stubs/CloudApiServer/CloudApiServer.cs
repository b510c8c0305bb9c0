// Stand-in for the jalrovex cloud REST API (the real service can't be had here).
// An HttpListener on 127.0.0.1 serving, from memory, the routes the 017 client calls:
// token, accesstoken, users, jalrovexID, logger, mqtt, accesscontrol/{mac}.
// Run by hand: mono CloudApiServer.exe PORT user:password ...  (stops on Enter), or start it in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudApiServer
{
    public class CloudApiServer : IDisposable
    {
        private readonly object sync = new object();
        private readonly HashSet<string> accountKeys = new HashSet<string>();
        private readonly Dictionary<string, DateTime> tokens = new Dictionary<string, DateTime>();
        private readonly List<JObject> users = new List<JObject>();
        private readonly List<JObject> ids = new List<JObject>();
        private readonly List<JObject> logs = new List<JObject>();
        private readonly Dictionary<string, JArray> accessControl = new Dictionary<string, JArray>();
        private HttpListener listener;
        private Thread thread;

        public int Port { get; private set; }
        public string BaseUrl => "http://127.0.0.1:" + Port + "/api/";

        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);
        public TimeSpan MqttLifetime { get; set; } = TimeSpan.FromHours(1);
        public string MqttUsername { get; set; } = "mqtt";
        public string MqttPassword { get; set; } = "mqtt";

        /// <summary>Times the MQTT credentials were handed out.</summary>
        public int MqttInfoRequests { get; private set; }

        /// <summary>Bodies received by POST mqtt.</summary>
        public List<JObject> PublishedMessages { get; } = new List<JObject>();

        /// <summary>An account the token route accepts (the client sends MD5(user + password)).</summary>
        public void AddAccount(string user, string password)
        {
            lock (sync) accountKeys.Add(MD5(user + password));
        }

        public void SetAccessControl(string macAddress, string jsonArray)
        {
            lock (sync) accessControl[macAddress] = JArray.Parse(jsonArray);
        }

        public void Start(int port = 0)
        {
            Port = port != 0 ? port : FreePort();
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            try { listener?.Stop(); listener?.Close(); } catch { }
            listener = null;
        }

        public void Dispose() => Stop();

        public static int Main(string[] args)
        {
            using (var server = new CloudApiServer())
            {
                foreach (var account in args.Skip(1))
                {
                    var parts = account.Split(new[] { ':' }, 2);
                    server.AddAccount(parts[0], parts.Length > 1 ? parts[1] : "");
                }
                server.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
                Console.WriteLine("cloud API stand-in on " + server.BaseUrl);
                Console.ReadLine();
            }
            return 0;
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static string MD5(string input)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.ASCII.GetBytes(input))).Replace("-", string.Empty);
        }

        private void Loop()
        {
            var l = listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch { return; }
                try
                {
                    string body;
                    using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    int status;
                    string answer;
                    lock (sync) answer = Handle(ctx.Request.HttpMethod, ctx.Request.Url.AbsolutePath, Bearer(ctx.Request), body, out status);
                    var bytes = Encoding.UTF8.GetBytes(answer ?? "");
                    ctx.Response.StatusCode = status;
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.ContentLength64 = bytes.Length;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.OutputStream.Close();
                }
                catch
                {
                    try { ctx.Response.StatusCode = 500; ctx.Response.Close(); } catch { }
                }
            }
        }

        private static string Bearer(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"] ?? "";
            return header.StartsWith("Bearer ") ? header.Substring(7).Trim() : "";
        }

        private string IssueToken()
        {
            var token = Guid.NewGuid().ToString("N");
            var validTo = DateTime.UtcNow.Add(TokenLifetime);
            tokens[token] = validTo;
            return new JObject { ["token"] = token, ["validTo"] = validTo }.ToString(Formatting.None);
        }

        private bool ValidToken(string bearer) => tokens.TryGetValue(bearer, out var validTo) && validTo > DateTime.UtcNow;

        private string Handle(string method, string path, string bearer, string body, out int status)
        {
            status = 200;
            var parts = path.Trim('/').Split('/').Skip(1).Select(Uri.UnescapeDataString).ToArray(); // after "api"
            string route = parts.Length > 0 ? parts[0] : "";

            if (route == "token" && method == "GET")
            {
                if (accountKeys.Contains(bearer)) return IssueToken();
                status = 401; return "";
            }
            if (route == "accesstoken" && method == "GET")
            {
                if (accountKeys.Contains(bearer) || ValidToken(bearer)) return IssueToken();
                status = 401; return "";
            }
            if (route == "mqtt" && method == "POST")
            {
                PublishedMessages.Add(JObject.Parse(body));
                return "true";
            }
            if (!ValidToken(bearer)) { status = 401; return ""; }

            switch (route)
            {
                case "users":
                    if (parts.Length == 1 && method == "GET") return new JArray(users).ToString(Formatting.None);
                    if (parts.Length == 1 && method == "PUT") { users.Add(WithUUID(JObject.Parse(body))); return ""; }
                    if (parts.Length == 1 && method == "DELETE") return Remove(users, (string)JObject.Parse(body)["UUID"], out status);
                    if (parts.Length == 3 && parts[1] == "subid" && method == "GET")
                        return Found(users.FirstOrDefault(u => (string)u["subID"] == parts[2]), out status);
                    if (parts.Length == 2 && method == "GET") return Found(Find(users, parts[1]), out status);
                    if (parts.Length == 2 && method == "POST") return Replace(users, parts[1], body, out status);
                    break;
                case "jalrovexID":
                    if (parts.Length == 1 && method == "PUT")
                    {
                        var item = WithUUID(JObject.Parse(body));
                        ids.Add(item);
                        return new JObject { ["Successfully"] = true, ["CodeID"] = item["UUID"] }.ToString(Formatting.None);
                    }
                    if (parts.Length == 2 && method == "GET") return Found(Find(ids, parts[1]), out status);
                    if (parts.Length == 2 && method == "POST") return Replace(ids, parts[1], body, out status);
                    break;
                case "logger":
                    if (parts.Length == 1 && method == "GET") return new JArray(logs).ToString(Formatting.None);
                    if (parts.Length == 1 && method == "PUT") { logs.Add(JObject.Parse(body)); return ""; }
                    if (parts.Length == 3 && parts[1] == "getlogsbysource" && method == "GET")
                        return new JArray(logs.Where(x => (string)x["logSource"] == parts[2])).ToString(Formatting.None);
                    break;
                case "mqtt":
                    if (method == "GET")
                    {
                        MqttInfoRequests++;
                        var now = DateTime.UtcNow;
                        return new JObject
                        {
                            ["clientUUID"] = Guid.NewGuid().ToString(),
                            ["username"] = MqttUsername,
                            ["password"] = MqttPassword,
                            ["issuedAt"] = now,
                            ["validTo"] = now.Add(MqttLifetime)
                        }.ToString(Formatting.None);
                    }
                    break;
                case "accesscontrol":
                    if (parts.Length == 2 && method == "GET")
                        return accessControl.TryGetValue(parts[1], out var list) ? list.ToString(Formatting.None) : "[]";
                    break;
            }
            status = 404;
            return "";
        }

        private static JObject WithUUID(JObject item)
        {
            if (string.IsNullOrEmpty((string)item["UUID"])) item["UUID"] = Guid.NewGuid().ToString();
            return item;
        }

        private static JObject Find(List<JObject> list, string uuid) => list.FirstOrDefault(x => (string)x["UUID"] == uuid);

        private static string Found(JObject item, out int status)
        {
            status = item != null ? 200 : 404;
            return item != null ? item.ToString(Formatting.None) : "";
        }

        private static string Replace(List<JObject> list, string uuid, string body, out int status)
        {
            int index = list.FindIndex(x => (string)x["UUID"] == uuid);
            if (index < 0) { status = 404; return ""; }
            var item = JObject.Parse(body);
            item["UUID"] = uuid;
            list[index] = item;
            status = 200;
            return "";
        }

        private static string Remove(List<JObject> list, string uuid, out int status)
        {
            status = list.RemoveAll(x => (string)x["UUID"] == uuid) > 0 ? 200 : 404;
            return "";
        }
    }
}
