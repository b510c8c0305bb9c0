/*
 * Bridges the bus channel to an MQTT broker through an MQTTnet managed client. AcceptMessages
 * collects messages whose topics are subscribed each time the client connects. Start makes sure
 * that list exists and then connects. Received messages go to the mediator with the channel header
 * removed from their topic. Send queues outgoing messages on the same client. Stop disposes the
 * client and drops the list.
 */
using bus_channel.Message;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Extensions.ManagedClient;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace bus_channel.Mqtt
{
    public class bus_channel_mqtt : ibus_channel
    {
        public string _header { get; private set; }

        public string _broker { get; private set; }
        public string _clientid { get; private set; }

        public string _username { get; private set; }
        public string _password { get; private set; }

        public int _port { get; private set; }

        public List<IMessage> _messages { get; private set; }

        IManagedMqttClient _mqttClient = null;
        public bus_channel_mqtt(string uid, string broker, string clientid, int port = 1883, string username = "", string password = "")
        { 
            // Prefix built from the uid, for example "/jalrovex/knx_x1/7" for uid "7". It is only
            // stripped from incoming topics; outgoing and subscribed topics are used exactly as
            // given.
            _header = "/jalrovex/knx_x1/" + uid;
            _broker = broker; 
            _clientid = clientid; 
            _username = username; 
            _password = password;
            _port = port;
        }

        public override void Start()
        {
            if(_messages==null)
                _messages = new List<IMessage>();

            Connect();
        }

        public override void Stop()
        {
            Disconnect();
            if(_messages!=null)
            {
                _messages.Clear();
                _messages = null;
            }
        }

        public override void Connect()
        {
            // Disposes any earlier client first, so calling Connect again leaves one client with
            // one set of handlers.
            Disconnect();

            MqttFactory mqttFactory = new MqttFactory();
            _mqttClient = mqttFactory.CreateManagedMqttClient();

            MqttClientOptionsBuilder optionsBuilder = new MqttClientOptionsBuilder()
                .WithTcpServer(_broker, _port)
                .WithClientId(_clientid)
                .WithKeepAlivePeriod(TimeSpan.FromSeconds(5));
            // Credentials are attached only for a non-empty username; the password alone is
            // ignored.
            if (!string.IsNullOrEmpty(_username))
                optionsBuilder.WithCredentials(_username, _password);
            MqttClientOptions options = optionsBuilder.Build();

            ManagedMqttClientOptions managedoptions = new ManagedMqttClientOptionsBuilder()
                .WithClientOptions(options)
                .Build();

            _mqttClient.ConnectedAsync += MqttClient_ConnectedAsync;
            _mqttClient.ConnectingFailedAsync += MqttClient_ConnectingFailedAsync;
            _mqttClient.ApplicationMessageReceivedAsync += MqttClient_ApplicationMessageReceivedAsync;

            // Not awaited, so Connect returns before the broker is reached; ConnectedAsync runs
            // later, once the connection is made.
            _mqttClient.StartAsync(managedoptions);
        }

        private Task MqttClient_ApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs arg)
        {
            // Strips the channel header from the incoming topic, so "/jalrovex/knx_x1/7/light" with
            // uid "7" reaches the dispatcher as "/light". Topics without the header pass through
            // unchanged.
            string topic = arg.ApplicationMessage.Topic.Replace(_header, "");
            string payload;
            try
            {
                // Decoded with the platform default encoding. If decoding or the notification
                // throws, the mediator gets a topic-only message instead.
                payload = System.Text.Encoding.Default.GetString(arg.ApplicationMessage.Payload);
                _mediator.Notify(this, new MqttMessage(topic, payload));
            }
            catch(Exception e)
            {
                System.Console.WriteLine("[xknxLogics] ERROR ON READING PAYLOAD" + e.Message);
                _mediator.Notify(this, new MqttMessage(topic));
            }
            

            return Task.CompletedTask;
        }

        private Task MqttClient_ConnectingFailedAsync(ConnectingFailedEventArgs arg)
        {
            // Failed connection attempts are swallowed and never reported to the mediator.
            return Task.CompletedTask;
        }

        private Task MqttClient_ConnectedAsync(MqttClientConnectedEventArgs arg)
        {
            ICollection<MQTTnet.Packets.MqttTopicFilter> topics = new List<MQTTnet.Packets.MqttTopicFilter>();
            // Each stored message is cast to MqttMessage, so any other IMessage type here throws.
            // Topics are subscribed at QoS 0 without the header.
            foreach(MqttMessage topicsToSubscribe in _messages)
            {
                topics.Add(new MqttTopicFilterBuilder()
                    .WithTopic(topicsToSubscribe.topic)
                    .WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.AtMostOnce)
                    .Build());
            }

            // The mediator hears "connected" before the subscription request is sent.
            _mediator.Notify(this, new MqttMessage("connected"));

            // This runs on every connection, so the subscriptions are renewed after each
            // reconnect.
            return _mqttClient.SubscribeAsync(topics);
        }

        public override void Disconnect()
        {
            _mqttClient?.Dispose();
        }

        /// <summary>
        /// Does nothing; all settings come from the constructor.
        /// </summary>
        public override void Setup(JObject setup)
        {
        }

        public override void Send(IMessage message)
        {
            if (message == null)
                return;

            MqttApplicationMessage mqttMesssage = new MqttApplicationMessageBuilder()
                .WithTopic(((MqttMessage)message).topic)
                .WithPayload(((MqttMessage)message).payload)
                .Build();

            _mqttClient.EnqueueAsync(mqttMesssage);
        }

        public override void AcceptMessages(List<IMessage> messages)
        {
            // Works before Start, creating the list if needed. Duplicates are kept. Topics added
            // after a connection are subscribed only on the next connect.
            if (_messages == null)
                _messages = new List<IMessage>();
            
            if (messages!=null)
                _messages.AddRange(messages);
        }
    }
}
