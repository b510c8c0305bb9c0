// Stand-in for an IP camera's snapshot URL: GET <path> with HTTP Basic authentication returns
// a fresh JPEG frame (a small picture whose colour changes with every frame); wrong or missing
// credentials get 401.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;

namespace DeviceStandIns
{
    public class IpCamera : HttpDevice
    {
        public string Path = "/snapshot.jpg";
        public string User = "admin";
        public string Password = "admin";
        public byte[] LastFrame;
        private int frames = 0;

        protected override void Handle(HttpListenerContext ctx)
        {
            if (ctx.Request.Url.AbsolutePath != Path)
            {
                Reply(ctx, "text/plain", "not found", 404);
                return;
            }
            string expected = "Basic " + Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(User + ":" + Password));
            if (ctx.Request.Headers["Authorization"] != expected)
            {
                ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"camera\"");
                Reply(ctx, "text/plain", "unauthorized", 401);
                return;
            }
            byte[] frame = Capture();
            Reply(ctx, "image/jpeg", frame);
        }

        private byte[] Capture()
        {
            lock (this)
            {
                frames++;
                using (Bitmap bmp = new Bitmap(64, 48))
                using (Graphics g = Graphics.FromImage(bmp))
                using (MemoryStream ms = new MemoryStream())
                {
                    g.Clear(Color.FromArgb((frames * 40) % 256, 128, 255 - (frames * 40) % 256));
                    g.FillRectangle(Brushes.White, (frames * 8) % 64, 20, 8, 8);
                    bmp.Save(ms, ImageFormat.Jpeg);
                    LastFrame = ms.ToArray();
                    return LastFrame;
                }
            }
        }
    }
}
