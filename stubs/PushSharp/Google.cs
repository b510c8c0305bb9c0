// Stand-in for PushSharp.Google (PushSharp 4 is not served here): the GCM broker POSTs each
// notification as GCM's HTTP JSON message ({"registration_ids":[..],"data":{..}}, header
// "Authorization: key=<auth token>") to the GCM send address, which the setting PUSHSHARP_GCM_URL
// replaces (a loopback sink in tests), and reads GCM's answer ({"results":[{"message_id"}|{"error"}]}).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using Newtonsoft.Json.Linq;
using PushSharp.Core;

namespace PushSharp.Google
{
    public class GcmConfiguration
    {
        public const string GCM_SEND_URL = "https://gcm-http.googleapis.com/gcm/send";

        public string SenderID { get; private set; }
        public string SenderAuthToken { get; private set; }
        public string ApplicationIdPackageName { get; private set; }
        public string GcmUrl { get; set; }

        public GcmConfiguration(string senderId, string senderAuthToken, string optionalApplicationIdPackageName)
        {
            SenderID = senderId;
            SenderAuthToken = senderAuthToken;
            ApplicationIdPackageName = optionalApplicationIdPackageName;
            GcmUrl = ServiceBroker<GcmNotification>.Setting("PUSHSHARP_GCM_URL", GCM_SEND_URL);
        }
    }

    public class GcmNotification
    {
        public string MessageId { get; set; }
        public List<string> RegistrationIds { get; set; }
        public string To { get; set; }
        public JObject Data { get; set; }
        public JObject Notification { get; set; }

        public GcmNotification()
        {
            RegistrationIds = new List<string>();
        }
    }

    public class GcmServiceBroker : ServiceBroker<GcmNotification>
    {
        public GcmConfiguration Configuration { get; private set; }

        public GcmServiceBroker(GcmConfiguration configuration)
        {
            Configuration = configuration;
        }

        protected override void Send(GcmNotification notification)
        {
            JObject message = new JObject();
            if (notification.To != null)
                message["to"] = notification.To;
            if (notification.RegistrationIds.Count > 0)
                message["registration_ids"] = new JArray(notification.RegistrationIds.ToArray());
            if (notification.Data != null)
                message["data"] = notification.Data;
            if (notification.Notification != null)
                message["notification"] = notification.Notification;

            WebHeaderCollection headers = new WebHeaderCollection();
            headers["Authorization"] = "key=" + Configuration.SenderAuthToken;
            headers["Sender"] = "id=" + Configuration.SenderID;

            string answer;
            WebHeaderCollection answerHeaders;
            int status = Post(Configuration.GcmUrl, "application/json", message.ToString(Newtonsoft.Json.Formatting.None), headers, out answer, out answerHeaders);

            if (status == 503 || status == 429)
            {
                int seconds;
                DateTime retry = DateTime.UtcNow.AddSeconds(int.TryParse(answerHeaders["Retry-After"], NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds) ? seconds : 60);
                throw new RetryAfterException(notification, "GCM requested a back-off", retry);
            }
            if (status < 200 || status > 299)
                throw new GcmNotificationException(notification, "HTTP " + status, answer);

            JObject result = JObject.Parse(answer);
            JArray results = result["results"] as JArray;
            List<string> ids = new List<string>(notification.RegistrationIds);
            if (notification.To != null)
                ids.Add(notification.To);

            List<GcmNotification> succeeded = new List<GcmNotification>();
            Dictionary<GcmNotification, Exception> failed = new Dictionary<GcmNotification, Exception>();
            for (int i = 0; results != null && i < results.Count; i++)
            {
                string id = i < ids.Count ? ids[i] : null;
                GcmNotification single = new GcmNotification { RegistrationIds = new List<string> { id }, Data = notification.Data, Notification = notification.Notification };
                string error = (string)results[i]["error"];
                if (error == null)
                {
                    single.MessageId = (string)results[i]["message_id"];
                    succeeded.Add(single);
                }
                else if (error == "NotRegistered" || error == "InvalidRegistration")
                    failed.Add(single, new DeviceSubscriptionExpiredException(single) { OldSubscriptionId = id, NewSubscriptionId = (string)results[i]["registration_id"] });
                else
                    failed.Add(single, new GcmNotificationException(single, error));
            }

            if (ids.Count <= 1)
            {
                if (failed.Count > 0)
                    foreach (Exception e in failed.Values)
                        throw e;
                if (succeeded.Count > 0)
                    notification.MessageId = succeeded[0].MessageId;
            }
            else if (failed.Count > 0)
                throw new GcmMulticastResultException { Succeeded = succeeded, Failed = failed };
        }
    }

    public class GcmNotificationException : NotificationException
    {
        public new GcmNotification Notification { get; private set; }
        public string Description { get; private set; }

        public GcmNotificationException(GcmNotification notification, string msg, string description = null) : base(msg, notification)
        {
            Notification = notification;
            Description = description ?? msg;
        }
    }

    /// <summary>A message to several devices that some of them refused.</summary>
    public class GcmMulticastResultException : Exception
    {
        public List<GcmNotification> Succeeded { get; set; }
        public Dictionary<GcmNotification, Exception> Failed { get; set; }

        public GcmMulticastResultException() : base("One or more Registration Id's failed in the multicast notification")
        {
            Succeeded = new List<GcmNotification>();
            Failed = new Dictionary<GcmNotification, Exception>();
        }
    }
}
