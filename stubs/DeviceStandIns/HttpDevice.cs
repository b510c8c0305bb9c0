// Stand-in helper: a small HTTP device on 127.0.0.1 (HttpListener) that hands each request to
// the device class and logs it.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIns
{
    public abstract class HttpDevice : IDisposable
    {
        private HttpListener listener;
        public int Port { get; private set; }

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
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            Thread t = new Thread(loop);
            t.IsBackground = true;
            t.Start();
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
                    Console.WriteLine("[" + GetType().Name + "] " + ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery);
                    Handle(ctx);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[" + GetType().Name + "] " + ex.Message);
                    ctx.Response.StatusCode = 500;
                }
                try { ctx.Response.Close(); } catch (Exception) { }
            }
        }

        protected abstract void Handle(HttpListenerContext ctx);

        protected static void Reply(HttpListenerContext ctx, string contentType, byte[] body, int status = 200)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
        }

        protected static void Reply(HttpListenerContext ctx, string contentType, string body, int status = 200)
        {
            Reply(ctx, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(body), status);
        }

        public virtual void Dispose()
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
