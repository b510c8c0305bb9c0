// Stand-in for the outside web services of the messaging plug-ins (HttpListener on 127.0.0.1):
//   GET  /services/sms/send.php?licenseid&destnumber&message   SMS gateway: records the SMS, answers "OK"
//   GET  /services/everequest.php?par1=<licence id>            push device registry: the devices
//        registered for that licence, as [{devicetype, accounts:"{\"data\":{\"user\":[{username,device_id,uid}]}}", applicationtype}]
//   GET  /download/certificates/<file>                         push certificates: files of CertificateFolder (404 if absent)
//   POST /gcm/send                                             GCM: one result per registration id
//   POST /3/device/<token>                                     APNS: 200
//   POST /wns/<channel>                                        WNS channel address: 200
// Every request is recorded in Requests. The program's settings point at it: SMS_GATEWAY_URL =
// http://127.0.0.1:<port>/services/sms/send.php, PUSH_REGISTRY_URL = http://127.0.0.1:<port>/services/everequest.php,
// PUSH_CERTIFICATES_URL = http://127.0.0.1:<port>/download/certificates/, PUSHSHARP_GCM_URL =
// http://127.0.0.1:<port>/gcm/send, PUSHSHARP_APNS_URL = http://127.0.0.1:<port>/3/device/.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace MessagingServices
{
    public class Request
    {
        public string Method;
        public string Path;
        public NameValueCollection Query;
        public NameValueCollection Headers;
        public string Body;
    }

    public class Device
    {
        public string LicenseID;
        public string Username;
        /// <summary>"android", "ios" or "wns".</summary>
        public string DeviceType;
        /// <summary>Registration id, device token or WNS channel address.</summary>
        public string DeviceID;
        /// <summary>"_EVE", "_Giove", "_iotGaltenex", "_Eccol_i".</summary>
        public string ApplicationType = "_EVE";
    }

    public class WebServices : IDisposable
    {
        private HttpListener listener;
        private int nextMessageId = 0;

        public int Port { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }
        public readonly List<Device> Devices = new List<Device>();
        public readonly List<Request> Requests = new List<Request>();
        public string CertificateFolder;
        public bool Verbose = true;

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Start(int port = 0)
        {
            Port = port > 0 ? port : FreePort();
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Thread t = new Thread(loop);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>The requests received on a path (a prefix), in order.</summary>
        public List<Request> Received(string pathPrefix)
        {
            lock (Requests)
                return Requests.Where(r => r.Path.StartsWith(pathPrefix)).ToList();
        }

        /// <summary>Waits for a request on a path (a prefix) that matches; null on timeout.</summary>
        public Request WaitFor(string pathPrefix, Func<Request, bool> match = null, int ms = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            do
            {
                Request r = Received(pathPrefix).FirstOrDefault(x => match == null || match(x));
                if (r != null)
                    return r;
                Thread.Sleep(50);
            } while (DateTime.Now < end);
            return null;
        }

        private void loop()
        {
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    Handle(ctx);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[MessagingServices] " + ex.Message);
                    ctx.Response.StatusCode = 500;
                }
                try { ctx.Response.Close(); } catch (Exception) { }
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            Request r = new Request
            {
                Method = ctx.Request.HttpMethod,
                Path = ctx.Request.Url.AbsolutePath,
                Query = ctx.Request.QueryString,
                Headers = ctx.Request.Headers
            };
            using (StreamReader sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                r.Body = sr.ReadToEnd();
            if (Verbose)
                Console.WriteLine("[MessagingServices] " + r.Method + " " + ctx.Request.Url.PathAndQuery + (r.Body.Length > 0 ? " " + r.Body : ""));
            lock (Requests)
                Requests.Add(r);

            if (r.Path == "/services/sms/send.php")
                Reply(ctx, "text/plain", "OK");
            else if (r.Path == "/services/everequest.php")
                Reply(ctx, "application/json", Registry(r.Query["par1"]));
            else if (r.Path.StartsWith("/download/certificates/"))
            {
                string file = CertificateFolder == null ? null : Path.Combine(CertificateFolder, Path.GetFileName(r.Path));
                if (file != null && File.Exists(file))
                    Reply(ctx, "application/x-pkcs12", File.ReadAllBytes(file));
                else
                    Reply(ctx, "text/plain", "not found", 404);
            }
            else if (r.Method == "POST" && r.Path == "/gcm/send")
                Reply(ctx, "application/json", GcmAnswer(JObject.Parse(r.Body)));
            else if (r.Method == "POST" && (r.Path.StartsWith("/3/device/") || r.Path.StartsWith("/wns/")))
                Reply(ctx, "text/plain", "");
            else
                Reply(ctx, "text/plain", "not found", 404);
        }

        /// <summary>One row per device type and application, listing that licence's users.</summary>
        private string Registry(string licenseID)
        {
            JArray rows = new JArray();
            List<Device> devices;
            lock (Devices)
                devices = Devices.Where(d => d.LicenseID == licenseID).ToList();
            foreach (var g in devices.GroupBy(d => d.DeviceType + "|" + d.ApplicationType))
            {
                JArray users = new JArray(g.Select(d => new JObject { ["username"] = d.Username, ["device_id"] = d.DeviceID, ["uid"] = d.LicenseID }));
                JObject accounts = new JObject { ["data"] = new JObject { ["user"] = users } };
                rows.Add(new JObject
                {
                    ["devicetype"] = g.First().DeviceType,
                    ["accounts"] = accounts.ToString(Newtonsoft.Json.Formatting.None),
                    ["applicationtype"] = g.First().ApplicationType
                });
            }
            return rows.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>A registration id the registry knows gets a message id, any other "NotRegistered".</summary>
        private string GcmAnswer(JObject message)
        {
            JArray ids = message["registration_ids"] as JArray ?? new JArray(message["to"]);
            JArray results = new JArray();
            int success = 0;
            foreach (JToken id in ids)
            {
                bool known;
                lock (Devices)
                    known = Devices.Any(d => d.DeviceType == "android" && d.DeviceID == (string)id);
                if (known)
                {
                    success++;
                    results.Add(new JObject { ["message_id"] = "0:" + Interlocked.Increment(ref nextMessageId) });
                }
                else
                    results.Add(new JObject { ["error"] = "NotRegistered" });
            }
            return new JObject { ["multicast_id"] = 1, ["success"] = success, ["failure"] = ids.Count - success, ["results"] = results }.ToString();
        }

        private static void Reply(HttpListenerContext ctx, string contentType, string body, int status = 200)
        {
            Reply(ctx, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(body), status);
        }

        private static void Reply(HttpListenerContext ctx, string contentType, byte[] body, int status = 200)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose()
        {
            if (listener != null)
            {
                HttpListener l = listener;
                listener = null;
                try { l.Close(); } catch (Exception) { }
            }
        }
    }
}
