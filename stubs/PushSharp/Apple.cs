// Stand-in for PushSharp.Apple (PushSharp 4 is not served here): the configuration loads the
// .p12 certificate as the library does, and the APNS broker POSTs each payload as JSON to
// "<APNS address><device token>" (the APNS HTTP provider shape, header "apns-id"), the address
// being Apple's for the environment unless the setting PUSHSHARP_APNS_URL replaces it (a
// loopback sink in tests). An answer other than 200 ({"reason":..}) fails the notification.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Newtonsoft.Json.Linq;
using PushSharp.Core;

namespace PushSharp.Apple
{
    public class ApnsConfiguration
    {
        public enum ApnsServerEnvironment
        {
            Sandbox,
            Production
        }

        public ApnsServerEnvironment ServerEnvironment { get; private set; }
        public X509Certificate2 Certificate { get; private set; }
        public string Url { get; set; }

        public ApnsConfiguration(ApnsServerEnvironment serverEnvironment, string certificateFile, string certificateFilePwd)
            : this(serverEnvironment, File.ReadAllBytes(certificateFile), certificateFilePwd)
        {
        }

        public ApnsConfiguration(ApnsServerEnvironment serverEnvironment, byte[] certificateData, string certificateFilePwd)
        {
            ServerEnvironment = serverEnvironment;
            Certificate = new X509Certificate2(certificateData, certificateFilePwd, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
            Url = ServiceBroker<ApnsNotification>.Setting("PUSHSHARP_APNS_URL",
                serverEnvironment == ApnsServerEnvironment.Production ? "https://api.push.apple.com/3/device/" : "https://api.sandbox.push.apple.com/3/device/");
        }
    }

    public class ApnsNotification
    {
        static int nextIdentifier = 0;

        public int Identifier { get; private set; }
        public string DeviceToken { get; set; }
        public JObject Payload { get; set; }
        public DateTime? Expiration { get; set; }

        public ApnsNotification()
        {
            Identifier = Interlocked.Increment(ref nextIdentifier);
        }
    }

    /// <summary>The status codes APNS answers a refused notification with.</summary>
    public enum ApnsNotificationErrorStatusCode
    {
        NoErrors = 0,
        ProcessingError = 1,
        MissingDeviceToken = 2,
        MissingTopic = 3,
        MissingPayload = 4,
        InvalidTokenSize = 5,
        InvalidTopicSize = 6,
        InvalidPayloadSize = 7,
        InvalidToken = 8,
        Shutdown = 10,
        ConnectionError = 254,
        Unknown = 255
    }

    public class ApnsServiceBroker : ServiceBroker<ApnsNotification>
    {
        public ApnsConfiguration Configuration { get; private set; }

        public ApnsServiceBroker(ApnsConfiguration configuration)
        {
            Configuration = configuration;
        }

        protected override void Send(ApnsNotification notification)
        {
            if (string.IsNullOrEmpty(notification.DeviceToken))
                throw new ApnsNotificationException(ApnsNotificationErrorStatusCode.MissingDeviceToken, notification);
            if (notification.Payload == null)
                throw new ApnsNotificationException(ApnsNotificationErrorStatusCode.MissingPayload, notification);

            WebHeaderCollection headers = new WebHeaderCollection();
            headers["apns-id"] = notification.Identifier.ToString();
            string answer;
            WebHeaderCollection answerHeaders;
            int status = Post(Configuration.Url + notification.DeviceToken, "application/json",
                notification.Payload.ToString(Newtonsoft.Json.Formatting.None), headers, out answer, out answerHeaders);
            if (status == 200)
                return;

            string reason = null;
            try { reason = (string)JObject.Parse(answer)["reason"]; } catch (Exception) { }
            ApnsNotificationErrorStatusCode code = ApnsNotificationErrorStatusCode.Unknown;
            if (reason == "BadDeviceToken" || reason == "Unregistered") code = ApnsNotificationErrorStatusCode.InvalidToken;
            else if (reason == "PayloadTooLarge") code = ApnsNotificationErrorStatusCode.InvalidPayloadSize;
            else if (reason == "MissingTopic") code = ApnsNotificationErrorStatusCode.MissingTopic;
            else if (status >= 500) code = ApnsNotificationErrorStatusCode.Shutdown;
            throw new ApnsNotificationException(code, notification);
        }
    }

    public class ApnsNotificationException : NotificationException
    {
        public new ApnsNotification Notification { get; private set; }
        public ApnsNotificationErrorStatusCode ErrorStatusCode { get; private set; }

        public ApnsNotificationException(ApnsNotificationErrorStatusCode errorStatusCode, ApnsNotification notification)
            : base("Notification Failed: " + errorStatusCode, notification)
        {
            Notification = notification;
            ErrorStatusCode = errorStatusCode;
        }
    }
}
