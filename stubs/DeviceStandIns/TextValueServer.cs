// Stand-in for the web address a DinaCloud parameter reads: GET <path> returns the value
// currently published there as plain text (set by the test or typed on standard input).
using System.Net;

namespace DeviceStandIns
{
    public class TextValueServer : HttpDevice
    {
        public string Path = "/value.txt";
        public volatile string Value = "";
        public int Requests = 0;

        protected override void Handle(HttpListenerContext ctx)
        {
            if (ctx.Request.Url.AbsolutePath != Path)
            {
                Reply(ctx, "text/plain", "not found", 404);
                return;
            }
            Requests++;
            Reply(ctx, "text/plain", Value + "\r\n");
        }
    }
}
