// Stand-in for PushSharp.Core (PushSharp 4 is not served here): the broker that queues
// notifications and sends them one by one on its own thread, raising OnNotificationSucceeded or
// OnNotificationFailed for each, and the exceptions the callers test for.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace PushSharp.Core
{
    public delegate void NotificationSuccessDelegate<TNotification>(TNotification notification);
    public delegate void NotificationFailureDelegate<TNotification>(TNotification notification, AggregateException exception);

    /// <summary>Base of the GCM, APNS and WNS brokers: a queue drained by one worker thread.</summary>
    public abstract class ServiceBroker<TNotification> where TNotification : class
    {
        public event NotificationSuccessDelegate<TNotification> OnNotificationSucceeded;
        public event NotificationFailureDelegate<TNotification> OnNotificationFailed;

        private BlockingCollection<TNotification> queue;
        private Thread worker;
        private volatile bool dropQueued;

        public void Start()
        {
            if (worker != null)
                return;
            queue = new BlockingCollection<TNotification>();
            dropQueued = false;
            worker = new Thread(work);
            worker.IsBackground = true;
            worker.Name = GetType().Name;
            worker.Start();
        }

        public void QueueNotification(TNotification notification)
        {
            if (worker == null)
                throw new InvalidOperationException("The broker is not started");
            queue.Add(notification);
        }

        /// <summary>Stops taking notifications; without <paramref name="immediately"/> the queued ones are sent first.</summary>
        public void Stop(bool immediately = false)
        {
            Thread w = worker;
            if (w == null)
                return;
            dropQueued = immediately;
            queue.CompleteAdding();
            worker = null;
            // Stop can be called from an event handler, that is from the worker itself.
            if (w != Thread.CurrentThread)
                w.Join();
        }

        private void work()
        {
            BlockingCollection<TNotification> q = queue;
            foreach (TNotification n in q.GetConsumingEnumerable())
            {
                if (dropQueued)
                    break;
                try
                {
                    Send(n);
                }
                catch (Exception ex)
                {
                    NotificationFailureDelegate<TNotification> failed = OnNotificationFailed;
                    if (failed != null)
                        failed(n, new AggregateException(ex));
                    continue;
                }
                NotificationSuccessDelegate<TNotification> succeeded = OnNotificationSucceeded;
                if (succeeded != null)
                    succeeded(n);
            }
        }

        /// <summary>Sends one notification; throws the service's exception when it is refused.</summary>
        protected abstract void Send(TNotification notification);

        /// <summary>POSTs the body and returns the status code and the answer (also for error codes).</summary>
        internal static int Post(string url, string contentType, string body, WebHeaderCollection headers, out string answer, out WebHeaderCollection answerHeaders)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.ContentType = contentType;
            req.Timeout = 20000;
            if (headers != null)
                foreach (string h in headers.AllKeys)
                    req.Headers[h] = headers[h];
            byte[] data = Encoding.UTF8.GetBytes(body);
            req.ContentLength = data.Length;
            using (Stream s = req.GetRequestStream())
                s.Write(data, 0, data.Length);
            HttpWebResponse resp;
            try
            {
                resp = (HttpWebResponse)req.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                resp = (HttpWebResponse)ex.Response;
            }
            using (resp)
            using (StreamReader r = new StreamReader(resp.GetResponseStream()))
            {
                answer = r.ReadToEnd();
                answerHeaders = resp.Headers;
                return (int)resp.StatusCode;
            }
        }

        /// <summary>The address a setting (environment variable) gives, else the service's own.</summary>
        internal static string Setting(string name, string serviceAddress)
        {
            string v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? serviceAddress : v;
        }
    }

    public class NotificationException : Exception
    {
        public object Notification { get; private set; }

        public NotificationException(string message, object notification) : base(message)
        {
            Notification = notification;
        }
    }

    /// <summary>The device's registration is no longer valid (the service may name a new one).</summary>
    public class DeviceSubscriptionExpiredException : Exception
    {
        public string OldSubscriptionId { get; set; }
        public string NewSubscriptionId { get; set; }
        public DateTime ExpiredAt { get; set; }
        public object Notification { get; private set; }

        public DeviceSubscriptionExpiredException(object notification) : base("Device Subscription has Expired")
        {
            Notification = notification;
            ExpiredAt = DateTime.UtcNow;
        }
    }

    /// <summary>The service asked not to send again before <see cref="RetryAfterUtc"/>.</summary>
    public class RetryAfterException : Exception
    {
        public DateTime RetryAfterUtc { get; set; }
        public object Notification { get; private set; }

        public RetryAfterException(object notification, string message, DateTime retryAfterUtc) : base(message)
        {
            Notification = notification;
            RetryAfterUtc = retryAfterUtc;
        }
    }
}
