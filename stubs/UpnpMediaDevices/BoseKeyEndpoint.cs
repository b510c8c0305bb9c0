// Stand-in for the key endpoint of a Bose SoundTouch speaker: POST http://<ip>:8090/key with
// <key state="press|release" sender="...">NAME</key> elements (one or more per body). Each key is
// logged on its renderer as "key press NAME" / "key release NAME"; a press of PLAY, PAUSE, STOP,
// PLAY_PAUSE, MUTE, VOLUME_UP or VOLUME_DOWN also acts on the renderer. Pair it with a
// MediaRenderer whose manufacturer is "Bose Corporation" on the same address.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace UpnpMediaDevices
{
    public class BoseKeyEndpoint : IDisposable
    {
        readonly MediaRenderer renderer;
        HttpListener listener;
        Thread thread;

        public BoseKeyEndpoint(MediaRenderer renderer)
        {
            this.renderer = renderer;
        }

        public void Start(string ip = "127.0.0.1", int port = 8090)
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://" + ip + ":" + port + "/");
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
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
                    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    bool ok = ctx.Request.HttpMethod == "POST" && ctx.Request.Url.AbsolutePath == "/key";
                    MatchCollection keys = Regex.Matches(body, "<key\\s+state\\s*=\\s*\"(\\w+)\"[^>]*>\\s*([A-Z0-9_]+)\\s*</key>");
                    if (ok && keys.Count > 0)
                    {
                        foreach (Match k in keys)
                            Key(k.Groups[1].Value, k.Groups[2].Value);
                        Reply(ctx, 200, "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><status>/key</status>");
                    }
                    else
                    {
                        Reply(ctx, ok ? 400 : 404, "<errors><error>bad request</error></errors>");
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Bose key endpoint: " + e.Message);
                }
            }
        }

        void Key(string state, string name)
        {
            renderer.Log("key " + state + " " + name);
            if (state != "press")
                return;
            switch (name)
            {
                case "PLAY": renderer.Transport(null, "PLAYING"); break;
                case "PAUSE": renderer.Transport(null, "PAUSED_PLAYBACK"); break;
                case "STOP": renderer.Transport(null, "STOPPED"); break;
                case "PLAY_PAUSE": renderer.Transport(null, renderer.TransportState == "PLAYING" ? "PAUSED_PLAYBACK" : "PLAYING"); break;
                case "MUTE": renderer.SetMuteOnDevice(!renderer.Mute); break;
                case "VOLUME_UP": renderer.SetVolumeOnDevice(Math.Min(100, renderer.Volume + 1)); break;
                case "VOLUME_DOWN": renderer.SetVolumeOnDevice(Math.Max(0, renderer.Volume - 1)); break;
            }
        }

        static void Reply(HttpListenerContext ctx, int status, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "text/xml";
            ctx.Response.ContentLength64 = b.Length;
            ctx.Response.OutputStream.Write(b, 0, b.Length);
            ctx.Response.Close();
        }
    }
}
