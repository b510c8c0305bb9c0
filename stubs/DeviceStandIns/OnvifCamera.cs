// Stand-in for an ONVIF camera: answers WS-Discovery probes (UDP multicast 239.255.255.250:3702,
// only inside a network namespace) with a ProbeMatch naming the camera in its scopes, and serves
// the media service at POST /onvif/Media (GetProfiles, GetStreamUri, GetSnapshotUri) after
// checking the WS-Security UsernameToken password digest, and ContinuousMove at POST /onvif/ptz
// (its pan and tilt velocity, "x y", is kept in Moves). Replies use the env:/trt:/tt: prefixes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace DeviceStandIns
{
    public class OnvifCamera : HttpDevice
    {
        public class Profile
        {
            public string Token, Name, Encoding;
            public int Width, Height;
        }

        public string Name = "StandInCam";
        public string User = "admin";
        public string Password = "admin";
        public readonly List<Profile> Profiles = new List<Profile>
        {
            new Profile { Token = "Profile_1", Name = "mainStream", Encoding = "H264", Width = 1920, Height = 1080 },
            new Profile { Token = "Profile_2", Name = "subStream", Encoding = "JPEG", Width = 640, Height = 360 }
        };
        public int ProbesAnswered = 0;
        public int Unauthorized = 0;
        public readonly List<string> Moves = new List<string>();

        private UdpClient discovery;
        private readonly string uuid = Guid.NewGuid().ToString();

        const string Env = "http://www.w3.org/2003/05/soap-envelope";
        const string Wsd = "http://schemas.xmlsoap.org/ws/2005/04/discovery";
        const string Wsa = "http://schemas.xmlsoap.org/ws/2004/08/addressing";

        /// <summary>Joins the WS-Discovery group; probes are answered from then on.</summary>
        public void StartDiscovery()
        {
            discovery = new UdpClient();
            discovery.ExclusiveAddressUse = false;
            discovery.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            discovery.Client.Bind(new IPEndPoint(IPAddress.Any, 3702));
            discovery.JoinMulticastGroup(IPAddress.Parse("239.255.255.250"));
            Thread t = new Thread(discoveryLoop);
            t.IsBackground = true;
            t.Start();
        }

        private void discoveryLoop()
        {
            while (discovery != null)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try { data = discovery.Receive(ref from); }
                catch (Exception) { return; }
                try
                {
                    XDocument probe = XDocument.Parse(Encoding.UTF8.GetString(data));
                    XElement p = probe.Root.Element(XName.Get("Body", Env))?.Element(XName.Get("Probe", Wsd));
                    if (p == null)
                        continue;
                    XElement types = p.Element(XName.Get("Types", Wsd));
                    if (types != null && types.Value.Trim() != "" && !types.Value.Contains("NetworkVideoTransmitter"))
                        continue;
                    string relates = probe.Root.Element(XName.Get("Header", Env))?.Element(XName.Get("MessageID", Wsa))?.Value ?? "";
                    byte[] answer = Encoding.UTF8.GetBytes(ProbeMatch(relates));
                    discovery.Send(answer, answer.Length, from);
                    ProbesAnswered++;
                    Console.WriteLine("[OnvifCamera] probe from " + from + " answered");
                }
                catch (Exception ex)
                {
                    // Not well-formed XML: a camera ignores such a probe.
                    Console.WriteLine("[OnvifCamera] probe from " + from + " ignored: " + ex.Message);
                }
            }
        }

        private string ProbeMatch(string relatesTo)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"" + Env + "\" xmlns:wsa=\"" + Wsa + "\" xmlns:d=\"" + Wsd + "\" xmlns:dn=\"http://www.onvif.org/ver10/network/wsdl\">" +
                "<SOAP-ENV:Header><wsa:MessageID>uuid:" + Guid.NewGuid() + "</wsa:MessageID><wsa:RelatesTo>" + SecurityElement(relatesTo) + "</wsa:RelatesTo>" +
                "<wsa:To>http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous</wsa:To>" +
                "<wsa:Action>http://schemas.xmlsoap.org/ws/2005/04/discovery/ProbeMatches</wsa:Action></SOAP-ENV:Header>" +
                "<SOAP-ENV:Body><d:ProbeMatches><d:ProbeMatch><wsa:EndpointReference><wsa:Address>urn:uuid:" + uuid + "</wsa:Address></wsa:EndpointReference>" +
                "<d:Types>dn:NetworkVideoTransmitter</d:Types>" +
                "<d:Scopes>onvif://www.onvif.org/type/video_encoder onvif://www.onvif.org/name/" + Uri.EscapeDataString(Name) + " onvif://www.onvif.org/hardware/StandIn</d:Scopes>" +
                "<d:XAddrs>http://127.0.0.1:" + Port + "/onvif/device_service</d:XAddrs><d:MetadataVersion>1</d:MetadataVersion>" +
                "</d:ProbeMatch></d:ProbeMatches></SOAP-ENV:Body></SOAP-ENV:Envelope>";
        }

        protected override void Handle(HttpListenerContext ctx)
        {
            if (ctx.Request.HttpMethod != "POST" || ctx.Request.Url.AbsolutePath != "/onvif/Media" && ctx.Request.Url.AbsolutePath != "/onvif/ptz")
            {
                Reply(ctx, "text/plain", "not found", 404);
                return;
            }
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            if (!Authorized(body))
            {
                Unauthorized++;
                Reply(ctx, "application/soap+xml", Fault("ter:NotAuthorized", "Sender not authorized"), 400);
                return;
            }
            // The request is recognised by the name of its body element, with any prefix.
            string answer;
            if (HasElement(body, "GetSnapshotUri"))
            {
                answer = "<trt:GetSnapshotUriResponse><trt:MediaUri><tt:Uri>http://" + ctx.Request.Url.Authority + "/onvif/snapshot/" + ProfileFor(body).Token +
                    "</tt:Uri><tt:InvalidAfterConnect>false</tt:InvalidAfterConnect><tt:InvalidAfterReboot>false</tt:InvalidAfterReboot><tt:Timeout>PT0S</tt:Timeout></trt:MediaUri></trt:GetSnapshotUriResponse>";
            }
            else if (HasElement(body, "GetStreamUri"))
            {
                answer = "<trt:GetStreamUriResponse><trt:MediaUri><tt:Uri>rtsp://" + ctx.Request.Url.Host + ":554/" + ProfileFor(body).Token +
                    "</tt:Uri><tt:InvalidAfterConnect>false</tt:InvalidAfterConnect><tt:InvalidAfterReboot>false</tt:InvalidAfterReboot><tt:Timeout>PT0S</tt:Timeout></trt:MediaUri></trt:GetStreamUriResponse>";
            }
            else if (HasElement(body, "ContinuousMove"))
            {
                Match v = Regex.Match(body, @"PanTilt x=['""]([^'""]*)['""] y=['""]([^'""]*)['""]");
                lock (Moves) Moves.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1}", double.Parse(v.Groups[1].Value, CultureInfo.InvariantCulture), double.Parse(v.Groups[2].Value, CultureInfo.InvariantCulture)));
                answer = "<ContinuousMoveResponse xmlns=\"http://www.onvif.org/ver20/ptz/wsdl\"/>";
            }
            else if (HasElement(body, "GetProfiles"))
            {
                StringBuilder sb = new StringBuilder("<trt:GetProfilesResponse>");
                foreach (Profile p in Profiles)
                    sb.Append("<trt:Profiles token=\"" + p.Token + "\" fixed=\"true\"><tt:Name>" + p.Name + "</tt:Name>" +
                        "<tt:VideoEncoderConfiguration token=\"VE_" + p.Token + "\"><tt:Name>VE_" + p.Token + "</tt:Name><tt:UseCount>1</tt:UseCount>" +
                        "<tt:Encoding>" + p.Encoding + "</tt:Encoding><tt:Resolution><tt:Width>" + p.Width + "</tt:Width><tt:Height>" + p.Height + "</tt:Height></tt:Resolution>" +
                        "</tt:VideoEncoderConfiguration></trt:Profiles>");
                answer = sb.Append("</trt:GetProfilesResponse>").ToString();
            }
            else
            {
                Reply(ctx, "application/soap+xml", Fault("ter:ActionNotSupported", "Action not supported"), 400);
                return;
            }
            Reply(ctx, "application/soap+xml", Envelope(answer));
        }

        private Profile ProfileFor(string body)
        {
            Match m = Regex.Match(body, @"<(\w+:)?ProfileToken>([^<]*)</(\w+:)?ProfileToken>");
            if (m.Success)
                foreach (Profile p in Profiles)
                    if (p.Token == m.Groups[2].Value)
                        return p;
            return Profiles[0];
        }

        /// <summary>PasswordDigest = Base64(SHA1(nonce + created + password)).</summary>
        private bool Authorized(string body)
        {
            string user = ElementText(body, "Username");
            string digest = ElementText(body, "Password");
            string nonce = ElementText(body, "Nonce");
            string created = ElementText(body, "Created");
            if (user != User || digest == null || nonce == null || created == null)
                return false;
            byte[] nonceBytes = Convert.FromBase64String(nonce);
            byte[] rest = Encoding.UTF8.GetBytes(created + Password);
            byte[] all = new byte[nonceBytes.Length + rest.Length];
            nonceBytes.CopyTo(all, 0);
            rest.CopyTo(all, nonceBytes.Length);
            using (SHA1 sha1 = SHA1.Create())
                return Convert.ToBase64String(sha1.ComputeHash(all)) == digest;
        }

        private static bool HasElement(string xml, string name)
        {
            return Regex.IsMatch(xml, @"<(\w+:)?" + name + @"[\s/>]");
        }

        private static string ElementText(string xml, string name)
        {
            Match m = Regex.Match(xml, @"<(\w+:)?" + name + @"(\s[^>]*)?>([^<]*)</(\w+:)?" + name + ">");
            return m.Success ? m.Groups[3].Value : null;
        }

        private static string SecurityElement(string s)
        {
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        private static string Envelope(string body)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><env:Envelope xmlns:env=\"" + Env +
                "\" xmlns:trt=\"http://www.onvif.org/ver10/media/wsdl\" xmlns:tt=\"http://www.onvif.org/ver10/schema\" xmlns:ter=\"http://www.onvif.org/ver10/error\"><env:Body>" +
                body + "</env:Body></env:Envelope>";
        }

        private static string Fault(string subcode, string reason)
        {
            return Envelope("<env:Fault><env:Code><env:Value>env:Sender</env:Value><env:Subcode><env:Value>" + subcode +
                "</env:Value></env:Subcode></env:Code><env:Reason><env:Text xml:lang=\"en\">" + reason + "</env:Text></env:Reason></env:Fault>");
        }

        public override void Dispose()
        {
            base.Dispose();
            if (discovery != null)
            {
                UdpClient d = discovery;
                discovery = null;
                d.Close();
            }
        }
    }
}
