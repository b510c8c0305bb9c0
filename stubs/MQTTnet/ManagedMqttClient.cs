// Stand-in for the MQTTnet 4 ManagedClient extension (MQTTnet.Extensions.ManagedClient) plus the
// MQTTnet 3 PublishAsync(ManagedMqttApplicationMessage) shape that 003 uses: a client that keeps
// itself connected (reconnect after AutoReconnectDelay), queues messages while offline and sends
// its subscriptions again after every reconnect. Runs over the MQTT 3.1.1 connection of
// stubs/MqttWire on one background thread.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Client;
using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Packets;
using MQTTnet.Protocol;
using MqttWire;

namespace MQTTnet.Extensions.ManagedClient
{
    public class ManagedMqttClientOptions
    {
        public MqttClientOptions ClientOptions { get; set; }
        public TimeSpan AutoReconnectDelay { get; set; } = TimeSpan.FromSeconds(5);
    }

    public class ManagedMqttClientOptionsBuilder
    {
        readonly ManagedMqttClientOptions options = new ManagedMqttClientOptions();

        public ManagedMqttClientOptionsBuilder WithAutoReconnectDelay(TimeSpan value)
        {
            options.AutoReconnectDelay = value;
            return this;
        }

        public ManagedMqttClientOptionsBuilder WithClientOptions(MqttClientOptions value)
        {
            options.ClientOptions = value;
            return this;
        }

        public ManagedMqttClientOptions Build()
        {
            if (options.ClientOptions == null)
                throw new InvalidOperationException("The ClientOptions cannot be null.");
            return options;
        }
    }

    public class ManagedMqttApplicationMessage
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public MqttApplicationMessage ApplicationMessage { get; set; }
    }

    public class ConnectingFailedEventArgs : EventArgs
    {
        public ConnectingFailedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public class ApplicationMessageProcessedEventArgs : EventArgs
    {
        public ApplicationMessageProcessedEventArgs(ManagedMqttApplicationMessage applicationMessage, Exception exception)
        {
            ApplicationMessage = applicationMessage;
            Exception = exception;
        }

        public ManagedMqttApplicationMessage ApplicationMessage { get; private set; }
        public Exception Exception { get; private set; }
    }

    /// <summary>Raised when the queue is full; this client's queue has no limit, so never.</summary>
    public class ApplicationMessageSkippedEventArgs : EventArgs
    {
        public ManagedMqttApplicationMessage ApplicationMessage { get; set; }
    }

    public interface IManagedMqttClient : IDisposable
    {
        bool IsConnected { get; }
        bool IsStarted { get; }

        event Func<MqttClientConnectedEventArgs, Task> ConnectedAsync;
        event Func<MqttClientDisconnectedEventArgs, Task> DisconnectedAsync;
        event Func<ConnectingFailedEventArgs, Task> ConnectingFailedAsync;
        event Func<MqttApplicationMessageReceivedEventArgs, Task> ApplicationMessageReceivedAsync;
        event Func<ApplicationMessageProcessedEventArgs, Task> ApplicationMessageProcessedAsync;
        event Func<ApplicationMessageSkippedEventArgs, Task> ApplicationMessageSkippedAsync;

        Task StartAsync(ManagedMqttClientOptions options);
        Task StopAsync();
        Task EnqueueAsync(MqttApplicationMessage applicationMessage);
        /// <summary>MQTTnet 3 shape.</summary>
        Task PublishAsync(ManagedMqttApplicationMessage applicationMessage);
        Task SubscribeAsync(ICollection<MqttTopicFilter> topicFilters);
    }

    public static class MqttFactoryExtensions
    {
        public static IManagedMqttClient CreateManagedMqttClient(this MqttFactory factory)
        {
            return new ManagedMqttClient();
        }
    }

    public static class ManagedMqttClientExtensions
    {
        public static Task SubscribeAsync(this IManagedMqttClient client, string topic, MqttQualityOfServiceLevel qualityOfServiceLevel = MqttQualityOfServiceLevel.AtMostOnce)
        {
            return client.SubscribeAsync(new List<MqttTopicFilter> { new MqttTopicFilter { Topic = topic, QualityOfServiceLevel = qualityOfServiceLevel } });
        }
    }

    class ManagedMqttClient : IManagedMqttClient
    {
        readonly MqttConnection connection = new MqttConnection();
        readonly object sync = new object();
        readonly Queue<ManagedMqttApplicationMessage> queue = new Queue<ManagedMqttApplicationMessage>();
        readonly Dictionary<string, MqttTopicFilter> subscriptions = new Dictionary<string, MqttTopicFilter>();
        readonly HashSet<string> pendingSubscriptions = new HashSet<string>();
        readonly AutoResetEvent wake = new AutoResetEvent(false);
        ManagedMqttClientOptions options;
        ManualResetEvent stop;
        Thread worker;
        bool wasConnected;

        public event Func<MqttClientConnectedEventArgs, Task> ConnectedAsync;
        public event Func<MqttClientDisconnectedEventArgs, Task> DisconnectedAsync;
        public event Func<ConnectingFailedEventArgs, Task> ConnectingFailedAsync;
        public event Func<MqttApplicationMessageReceivedEventArgs, Task> ApplicationMessageReceivedAsync;
        public event Func<ApplicationMessageProcessedEventArgs, Task> ApplicationMessageProcessedAsync;
        public event Func<ApplicationMessageSkippedEventArgs, Task> ApplicationMessageSkippedAsync;

        public ManagedMqttClient()
        {
            connection.MessageReceived += (topic, payload, qos, retain) =>
            {
                MqttApplicationMessage message = new MqttApplicationMessage
                {
                    Topic = topic,
                    Payload = payload,
                    QualityOfServiceLevel = (MqttQualityOfServiceLevel)qos,
                    Retain = retain
                };
                Raise(ApplicationMessageReceivedAsync, new MqttApplicationMessageReceivedEventArgs(options != null ? options.ClientOptions.ClientId : null, message));
            };
            connection.Closed += e => wake.Set();
        }

        public bool IsConnected { get { return connection.IsConnected; } }
        public bool IsStarted { get { return worker != null; } }

        public Task StartAsync(ManagedMqttClientOptions options)
        {
            if (options == null)
                throw new ArgumentNullException("options");
            lock (sync)
            {
                if (worker != null)
                    throw new InvalidOperationException("The managed client is already started.");
                this.options = options;
                stop = new ManualResetEvent(false);
                ManualResetEvent stopThis = stop;
                worker = new Thread(() => Maintain(stopThis)) { IsBackground = true, Name = "MQTT managed client" };
                worker.Start();
            }
            return Task.CompletedTask;
        }

        public Task StopAsync()
        {
            Thread t;
            lock (sync)
            {
                t = worker;
                worker = null;
                if (stop != null)
                    stop.Set();
            }
            if (t != null && t != Thread.CurrentThread)
                t.Join(10000);
            connection.Disconnect();
            if (wasConnected)
            {
                wasConnected = false;
                Raise(DisconnectedAsync, new MqttClientDisconnectedEventArgs(MqttClientDisconnectReason.NormalDisconnection, null));
            }
            return Task.CompletedTask;
        }

        public Task EnqueueAsync(MqttApplicationMessage applicationMessage)
        {
            if (applicationMessage == null)
                throw new ArgumentNullException("applicationMessage");
            return PublishAsync(new ManagedMqttApplicationMessage { ApplicationMessage = applicationMessage });
        }

        public Task PublishAsync(ManagedMqttApplicationMessage applicationMessage)
        {
            if (applicationMessage == null)
                throw new ArgumentNullException("applicationMessage");
            lock (sync)
                queue.Enqueue(applicationMessage);
            wake.Set();
            return Task.CompletedTask;
        }

        public Task SubscribeAsync(ICollection<MqttTopicFilter> topicFilters)
        {
            if (topicFilters == null)
                throw new ArgumentNullException("topicFilters");
            lock (sync)
            {
                foreach (MqttTopicFilter filter in topicFilters)
                {
                    subscriptions[filter.Topic] = filter;
                    pendingSubscriptions.Add(filter.Topic);
                }
            }
            wake.Set();
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            StopAsync();
        }

        void Maintain(ManualResetEvent stopThis)
        {
            while (!stopThis.WaitOne(0))
            {
                if (!connection.IsConnected)
                {
                    if (wasConnected)
                    {
                        wasConnected = false;
                        Raise(DisconnectedAsync, new MqttClientDisconnectedEventArgs(MqttClientDisconnectReason.UnspecifiedError, new System.IO.IOException("Connection to the broker lost")));
                    }
                    MqttClientOptions o = options.ClientOptions;
                    Exception failure = null;
                    try
                    {
                        byte code = connection.Connect(o.Server, o.Port, o.ClientId, o.Username, o.Password, o.CleanSession, (int)o.KeepAlivePeriod.TotalSeconds);
                        if (code != 0)
                            failure = new Exception("Connecting with MQTT server failed (" + (MqttClientConnectResultCode)code + ").");
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                    if (stopThis.WaitOne(0))
                        break;
                    if (failure != null)
                    {
                        Raise(ConnectingFailedAsync, new ConnectingFailedEventArgs(failure));
                        stopThis.WaitOne(options.AutoReconnectDelay);
                        continue;
                    }
                    wasConnected = true;
                    lock (sync)
                    {
                        foreach (string topic in subscriptions.Keys)
                            pendingSubscriptions.Add(topic);
                    }
                    Raise(ConnectedAsync, new MqttClientConnectedEventArgs(new MqttClientConnectResult { ResultCode = MqttClientConnectResultCode.Success }));
                }

                try
                {
                    SendSubscriptions();
                    PublishQueue(stopThis);
                }
                catch (Exception)
                {
                    // The connection dropped: the loop reconnects and sends what is left.
                    continue;
                }
                wake.WaitOne(1000);
            }
        }

        void SendSubscriptions()
        {
            List<MqttTopicFilter> filters = new List<MqttTopicFilter>();
            lock (sync)
            {
                foreach (string topic in pendingSubscriptions)
                    filters.Add(subscriptions[topic]);
                pendingSubscriptions.Clear();
            }
            if (filters.Count == 0)
                return;
            string[] topics = new string[filters.Count];
            byte[] qos = new byte[filters.Count];
            for (int i = 0; i < filters.Count; i++)
            {
                topics[i] = filters[i].Topic;
                qos[i] = (byte)filters[i].QualityOfServiceLevel;
            }
            try
            {
                connection.Subscribe(topics, qos);
            }
            catch
            {
                lock (sync)
                {
                    foreach (string topic in topics)
                        pendingSubscriptions.Add(topic);
                }
                throw;
            }
        }

        void PublishQueue(ManualResetEvent stopThis)
        {
            while (!stopThis.WaitOne(0))
            {
                ManagedMqttApplicationMessage next;
                lock (sync)
                {
                    if (queue.Count == 0)
                        return;
                    next = queue.Peek();
                }
                MqttApplicationMessage m = next.ApplicationMessage;
                connection.Publish(m.Topic, m.Payload, (byte)m.QualityOfServiceLevel, m.Retain);
                lock (sync)
                    queue.Dequeue();
                Raise(ApplicationMessageProcessedAsync, new ApplicationMessageProcessedEventArgs(next, null));
            }
        }

        static void Raise<T>(Func<T, Task> handlers, T args)
        {
            if (handlers == null)
                return;
            foreach (Func<T, Task> handler in handlers.GetInvocationList())
            {
                try
                {
                    Task t = handler(args);
                    if (t != null)
                        t.GetAwaiter().GetResult();
                }
                catch (Exception e)
                {
                    Console.WriteLine("MQTT event handler: " + e.Message);
                }
            }
        }
    }
}
