// Stand-in for a 4x4 HDMI matrix with the "tlwdemo.cgi" HTTP interface: GET
// /tlwdemo.cgi?Out1=<input>..&Out4=<input>[&EnN=N][&Pwr=1|2][&bp=1|2] sets the routing, the
// enabled outputs (an output not named is disabled), power (1 on, 2 off) and the beeper, and
// the reply page shows the resulting state.
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace DeviceStandIns
{
    public class HdmiMatrix : HttpDevice
    {
        public readonly int[] Outputs = { 1, 2, 3, 4 };
        public readonly bool[] Enabled = { true, true, true, true };
        public bool Power = false;
        public bool Beep = false;
        public int Requests = 0;

        protected override void Handle(HttpListenerContext ctx)
        {
            if (ctx.Request.Url.AbsolutePath != "/tlwdemo.cgi")
            {
                Reply(ctx, "text/plain", "not found", 404);
                return;
            }
            NameValueCollection q = ctx.Request.QueryString;
            lock (this)
            {
                for (int i = 0; i < 4; i++)
                {
                    string o = q["Out" + (i + 1)];
                    if (o != null)
                    {
                        int input = int.Parse(o);
                        if (input < 1 || input > 4)
                        {
                            Reply(ctx, "text/plain", "bad input " + o, 400);
                            return;
                        }
                        Outputs[i] = input;
                    }
                    Enabled[i] = q["En" + (i + 1)] == (i + 1).ToString();
                }
                if (q["Pwr"] != null) Power = q["Pwr"] == "1";
                if (q["bp"] != null) Beep = q["bp"] == "1";
                Requests++;
            }
            Reply(ctx, "text/html", "<html><body>" + Describe() + "</body></html>");
        }

        public string Describe()
        {
            StringBuilder sb = new StringBuilder();
            lock (this)
            {
                for (int i = 0; i < 4; i++)
                    sb.Append("Out" + (i + 1) + "=In" + Outputs[i] + (Enabled[i] ? " on" : " off") + "; ");
                sb.Append("Power " + (Power ? "on" : "off") + "; Beep " + (Beep ? "on" : "off"));
            }
            return sb.ToString();
        }
    }
}
