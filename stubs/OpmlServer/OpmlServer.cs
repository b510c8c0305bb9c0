// Stand-in for the TuneIn (RadioTime) OPML directory service, on 127.0.0.1:
//   GET /  or /Browse.ashx          OPML listing every station
//   GET /Search.ashx?query=TEXT      OPML listing the stations whose name contains TEXT
//   GET /Tune.ashx?id=N              the stream address of station N, one per line
// Listing outlines carry text, URL (the station's Tune.ashx link) and image.
// Run by hand: mono OpmlServer.exe [port] "Name=http://stream" ...  (stops on Enter).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;

namespace OpmlServer
{
    public class OpmlServer : IDisposable
    {
        class Station { public string Name, StreamUrl, Image; }

        readonly List<Station> stations = new List<Station>();
        HttpListener listener;
        public int Port { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }

        public void AddStation(string name, string streamUrl, string image = "")
        {
            lock (stations)
                stations.Add(new Station { Name = name, StreamUrl = streamUrl, Image = image });
        }

        public void Start(int port = 0)
        {
            if (port == 0)
            {
                TcpListener l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
            }
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            if (listener != null)
            {
                listener.Close();
                listener = null;
            }
        }

        void Serve()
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
                try
                {
                    Handle(ctx);
                }
                catch (Exception e)
                {
                    Console.WriteLine("OPML server: " + e.Message);
                }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            Console.WriteLine("OPML server: GET " + ctx.Request.Url.PathAndQuery);
            List<Station> list;
            lock (stations)
                list = new List<Station>(stations);

            if (path == "/Tune.ashx")
            {
                int id;
                if (int.TryParse(ctx.Request.QueryString["id"], NumberStyles.Integer, CultureInfo.InvariantCulture, out id) && id >= 0 && id < list.Count)
                    Reply(ctx, 200, "audio/x-mpegurl", list[id].StreamUrl + "\n");
                else
                    Reply(ctx, 404, "text/plain", "unknown station\n");
                return;
            }

            string query = null;
            if (path == "/Search.ashx")
                query = ctx.Request.QueryString["query"] ?? "";
            else if (path != "/" && path != "/Browse.ashx")
            {
                Reply(ctx, 404, "text/plain", "not found\n");
                return;
            }

            StringBuilder opml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><opml version=\"1\"><head><title>" +
                (query == null ? "Stations" : "Search Results: " + SecurityElement.Escape(query)) + "</title><status>200</status></head><body>");
            for (int i = 0; i < list.Count; i++)
            {
                if (query != null && list[i].Name.IndexOf(query, StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                opml.Append("<outline type=\"audio\" text=\"" + SecurityElement.Escape(list[i].Name) + "\" URL=\"" +
                    SecurityElement.Escape(BaseUrl + "Tune.ashx?id=" + i) + "\" image=\"" + SecurityElement.Escape(list[i].Image) + "\"/>");
            }
            opml.Append("</body></opml>");
            Reply(ctx, 200, "text/x-opml", opml.ToString());
        }

        static void Reply(HttpListenerContext ctx, int status, string type, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type + "; charset=utf-8";
            ctx.Response.ContentLength64 = b.Length;
            ctx.Response.OutputStream.Write(b, 0, b.Length);
            ctx.Response.Close();
        }

        public static int Main(string[] args)
        {
            int port = 0;
            int first = 0;
            if (args.Length > 0 && int.TryParse(args[0], out port))
                first = 1;
            using (OpmlServer s = new OpmlServer())
            {
                for (int i = first; i < args.Length; i++)
                {
                    int eq = args[i].IndexOf('=');
                    if (eq > 0)
                        s.AddStation(args[i].Substring(0, eq), args[i].Substring(eq + 1));
                }
                s.Start(port);
                Console.WriteLine("OPML directory on " + s.BaseUrl + " (set RADIOTIME_OPML_URL to it)");
                Console.ReadLine();
            }
            return 0;
        }
    }
}
