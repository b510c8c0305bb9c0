// Stand-in for the RadioTime (TuneIn) OPML client library, which no registry serves.
// RadioTime.GetData(url) fetches an OPML listing over HTTP (adding formats=mp3,wma as the settings
// ask) and lists every <outline> of its <body>, nested ones included, in document order, as Body.
// A reply that is not OPML (e.g. the stream list a Tune.ashx link returns) leaves Body empty.
// The OPML root used when no URL is given is RadioTimeSetting.DefaultStartupUrl: the environment
// variable RADIOTIME_OPML_URL, else http://opml.radiotime.com/ (tests point it at a loopback server).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace RadioTimeOpmlApi
{
    public class RadioTimeSetting
    {
        public static string DefaultStartupUrl =
            Environment.GetEnvironmentVariable("RADIOTIME_OPML_URL") ?? "http://opml.radiotime.com/";

        public string StartupUrl { get; set; }
        public bool Mp3 { get; set; }
        public bool Wma { get; set; }

        public RadioTimeSetting()
        {
            StartupUrl = DefaultStartupUrl;
        }
    }

    public class RadioTimeOutline
    {
        public string Text { get; set; }
        public string Url { get; set; }
        public string Image { get; set; }
    }

    public class RadioTime
    {
        public RadioTimeSetting Settings { get; private set; }
        public List<RadioTimeOutline> Body { get; private set; }

        public RadioTime()
        {
            Settings = new RadioTimeSetting();
            Body = new List<RadioTimeOutline>();
        }

        public void GetData(string url)
        {
            if (string.IsNullOrEmpty(url))
                url = Settings.StartupUrl;

            List<string> formats = new List<string>();
            if (Settings.Mp3) formats.Add("mp3");
            if (Settings.Wma) formats.Add("wma");
            if (formats.Count > 0 && url.IndexOf("formats=", StringComparison.OrdinalIgnoreCase) < 0)
                url += (url.Contains("?") ? "&" : "?") + "formats=" + string.Join(",", formats);

            string text;
            using (WebClient web = new WebClient())
            {
                web.Encoding = Encoding.UTF8;
                text = web.DownloadString(url);
            }

            Body = new List<RadioTimeOutline>();
            XDocument opml;
            try
            {
                opml = XDocument.Parse(text);
            }
            catch (XmlException)
            {
                return;
            }
            if (opml.Root == null || opml.Root.Name.LocalName != "opml")
                return;

            XElement body = opml.Root.Element("body");
            if (body == null)
                return;
            foreach (XElement outline in body.Descendants("outline"))
            {
                Body.Add(new RadioTimeOutline
                {
                    Text = Attr(outline, "text"),
                    Url = Attr(outline, "URL") ?? Attr(outline, "url"),
                    Image = Attr(outline, "image"),
                });
            }
        }

        static string Attr(XElement e, string name)
        {
            XAttribute a = e.Attribute(name);
            return a == null ? null : a.Value;
        }
    }
}
