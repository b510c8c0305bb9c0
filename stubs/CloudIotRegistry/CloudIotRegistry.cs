// Stand-in for the Cloud IoT device registry REST API (the service is retired).
// An HttpListener on 127.0.0.1 serving, from memory, under /v1/projects/{p}/locations/{r}/registries/{reg}:
//   POST /devices                 create a device (409 if the id exists); answers the device with a numId
//   POST :bindDeviceToGateway     {"gatewayId","deviceId"}: both must exist, the gateway must be a GATEWAY
// Run by hand: mono CloudIotRegistry.exe PORT  (stops on Enter), or start it in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudIotRegistry
{
    public class CloudIotRegistry : IDisposable
    {
        private readonly object sync = new object();
        private HttpListener listener;
        private ulong nextNumId = 1;

        /// <summary>Devices by registry path + "/devices/" + id.</summary>
        public Dictionary<string, JObject> Devices { get; } = new Dictionary<string, JObject>();

        /// <summary>Bindings as "gatewayId deviceId".</summary>
        public HashSet<string> Bindings { get; } = new HashSet<string>();

        public int Port { get; private set; }
        public string BaseUrl => "http://127.0.0.1:" + Port + "/v1/";

        /// <summary>The device stored under this registry path, or null.</summary>
        public JObject Device(string project, string region, string registry, string id)
        {
            lock (sync)
                return Devices.TryGetValue($"projects/{project}/locations/{region}/registries/{registry}/devices/{id}", out var device) ? device : null;
        }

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
            using (var server = new CloudIotRegistry())
            {
                server.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
                Console.WriteLine("Cloud IoT registry stand-in on " + server.BaseUrl);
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
                    lock (sync) answer = Handle(ctx.Request.HttpMethod, Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath), body, out status);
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

        private static string Error(int code, string message, out int status)
        {
            status = code;
            return new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } }.ToString(Formatting.None);
        }

        private string Handle(string method, string path, string body, out int status)
        {
            status = 200;
            if (!path.StartsWith("/v1/projects/")) return Error(404, "not found", out status);
            string resource = path.Substring("/v1/".Length);
            int colon = resource.LastIndexOf(':');
            string verb = colon > resource.LastIndexOf('/') ? resource.Substring(colon + 1) : "";
            if (verb != "") resource = resource.Substring(0, colon);
            var parts = resource.Split('/');
            // projects/{p}/locations/{r}/registries/{reg}[/devices[/{id}]]
            if (parts.Length < 6 || parts[0] != "projects" || parts[2] != "locations" || parts[4] != "registries")
                return Error(404, "not found", out status);
            string registry = string.Join("/", parts, 0, 6);

            if (method == "POST" && parts.Length == 7 && parts[6] == "devices" && verb == "")
            {
                var device = JObject.Parse(body);
                string id = (string)device["id"];
                if (string.IsNullOrEmpty(id)) return Error(400, "id missing", out status);
                string key = registry + "/devices/" + id;
                if (Devices.ContainsKey(key)) return Error(409, "device exists", out status);
                device["numId"] = (nextNumId++).ToString();
                device["name"] = key;
                Devices[key] = device;
                return device.ToString(Formatting.None);
            }
            if (method == "POST" && parts.Length == 6 && verb == "bindDeviceToGateway")
            {
                var request = JObject.Parse(body);
                string gatewayId = (string)request["gatewayId"], deviceId = (string)request["deviceId"];
                if (!Devices.TryGetValue(registry + "/devices/" + gatewayId, out var gateway) || !Devices.ContainsKey(registry + "/devices/" + deviceId))
                    return Error(404, "no device", out status);
                if ((string)gateway.SelectToken("gatewayConfig.gatewayType") != "GATEWAY")
                    return Error(400, gatewayId + " is not a gateway", out status);
                Bindings.Add(gatewayId + " " + deviceId);
                return "{}";
            }
            return Error(404, "not found", out status);
        }
    }
}
