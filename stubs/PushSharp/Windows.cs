// Stand-in for PushSharp.Windows (PushSharp 4 is not served here): the WNS broker POSTs each
// toast's XML to the device's channel address (ChannelUri, as WNS does), with "X-WNS-Type:
// wns/toast" and the package identity in the headers; the sign-in to the Windows store service
// is not made. An answer other than 200 fails the notification.
using System;
using System.Net;
using System.Xml.Linq;
using PushSharp.Core;

namespace PushSharp.Windows
{
    public class WnsConfiguration
    {
        public string PackageName { get; private set; }
        public string PackageSecurityIdentifier { get; private set; }
        public string ClientSecret { get; private set; }

        public WnsConfiguration(string packageName, string packageSecurityIdentifier, string clientSecret)
        {
            PackageName = packageName;
            PackageSecurityIdentifier = packageSecurityIdentifier;
            ClientSecret = clientSecret;
        }
    }

    public abstract class WnsNotification
    {
        public string ChannelUri { get; set; }
        public XElement Payload { get; set; }
        internal abstract string Type { get; }
    }

    public class WnsToastNotification : WnsNotification
    {
        internal override string Type { get { return "wns/toast"; } }
    }

    public class WnsServiceBroker : ServiceBroker<WnsNotification>
    {
        public WnsConfiguration Configuration { get; private set; }

        public WnsServiceBroker(WnsConfiguration configuration)
        {
            Configuration = configuration;
        }

        protected override void Send(WnsNotification notification)
        {
            WebHeaderCollection headers = new WebHeaderCollection();
            headers["X-WNS-Type"] = notification.Type;
            headers["X-WNS-PackageSID"] = Configuration.PackageSecurityIdentifier;
            string answer;
            WebHeaderCollection answerHeaders;
            int status = Post(notification.ChannelUri, "text/xml", notification.Payload.ToString(SaveOptions.DisableFormatting), headers, out answer, out answerHeaders);
            if (status != 200)
                throw new WnsNotificationException(notification, "WNS answered HTTP " + status + " " + answerHeaders["X-WNS-Error-Description"]);
        }
    }

    public class WnsNotificationException : NotificationException
    {
        public new WnsNotification Notification { get; private set; }

        public WnsNotificationException(WnsNotification notification, string msg) : base(msg, notification)
        {
            Notification = notification;
        }
    }
}
