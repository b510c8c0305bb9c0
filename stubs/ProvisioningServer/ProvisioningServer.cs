// Stand-in for the IoT provisioning service (the real service can't be had here).
// An HttpListener on 127.0.0.1 answering POST connect/devices, connect/modules and connect/services
// under /provisioning_service/api/v1/: devices and modules get MQTT credentials, services are bound
// to an already provisioned client. State is kept in memory.
// Run by hand: mono ProvisioningServer.exe PORT  (stops on Enter), or start it in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProvisioningServer
{
    public class ProvisioningServer : IDisposable
    {
        private readonly object sync = new object();
        private HttpListener listener;

        /// <summary>Provisioned clients: client_id → the request that provisioned it.</summary>
        public Dictionary<string, JObject> Clients { get; } = new Dictionary<string, JObject>();

        /// <summary>Service bindings: "client_id service_type resource_id".</summary>
        public List<string> Services { get; } = new List<string>();

        public int Port { get; private set; }
        public string BaseUrl => "http://127.0.0.1:" + Port + "/provisioning_service/api/v1/";

        public void Start(int port = 0)
        {
            if (port == 0)
            {
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
            }
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            try { listener?.Stop(); listener?.Close(); } catch { }
            listener = null;
        }

        public void Dispose() => Stop();

        public static int Main(string[] args)
        {
            using (var server = new ProvisioningServer())
            {
                server.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
                Console.WriteLine("provisioning stand-in on " + server.BaseUrl);
                Console.ReadLine();
            }
            return 0;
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
                    lock (sync) answer = Handle(ctx.Request.HttpMethod, ctx.Request.Url.AbsolutePath, body, out status);
                    var bytes = Encoding.UTF8.GetBytes(answer);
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

        private string Handle(string method, string path, string body, out int status)
        {
            status = 404;
            if (method != "POST" || !path.StartsWith("/provisioning_service/api/v1/connect/")) return "";
            var request = JObject.Parse(body);
            string clientID = (string)request["client_id"];
            if (string.IsNullOrEmpty(clientID)) { status = 400; return ""; }

            switch (path.Substring("/provisioning_service/api/v1/connect/".Length))
            {
                case "devices":
                    return Provision(clientID, request, out status);
                case "modules":
                    if (!Clients.ContainsKey((string)request["device_id"] ?? "")) return "";
                    return Provision(clientID, request, out status);
                case "services":
                    if (!Clients.ContainsKey(clientID)) return "";
                    Services.Add(clientID + " " + request["service_type"] + " " + request["resource_id"]);
                    status = 200;
                    return "";
            }
            return "";
        }

        private string Provision(string clientID, JObject request, out int status)
        {
            Clients[clientID] = request;
            status = 200;
            return new JObject
            {
                ["client_id"] = clientID,
                ["username"] = clientID,
                ["password"] = Guid.NewGuid().ToString("N")
            }.ToString(Formatting.None);
        }
    }
}
