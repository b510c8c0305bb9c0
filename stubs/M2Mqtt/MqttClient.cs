// Stand-in for the M2Mqtt 4.3 client (uPLibrary.Networking.M2Mqtt.MqttClient), which no registry
// serves for net48: only the members the code calls, over the small MQTT 3.1.1 connection of
// stubs/MqttWire. Plain TCP only (no TLS).
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using MqttWire;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
    public enum MqttSslProtocols
    {
        None
    }

    public class MqttClient
    {
        public delegate void MqttMsgPublishEventHandler(object sender, MqttMsgPublishEventArgs e);

        /// <summary>Raised on the receive thread for every message of every subscription.</summary>
        public event MqttMsgPublishEventHandler MqttMsgPublishReceived;

        readonly string brokerHostName;
        readonly int brokerPort;
        readonly MqttConnection connection = new MqttConnection();

        public MqttClient(string brokerHostName, int brokerPort, bool secure, MqttSslProtocols sslProtocol,
            RemoteCertificateValidationCallback userCertificateValidationCallback, LocalCertificateSelectionCallback userCertificateSelectionCallback)
            : this(brokerHostName, brokerPort, secure, null, null, sslProtocol, userCertificateValidationCallback, userCertificateSelectionCallback)
        {
        }

        public MqttClient(string brokerHostName, int brokerPort, bool secure, X509Certificate caCert, X509Certificate clientCert, MqttSslProtocols sslProtocol,
            RemoteCertificateValidationCallback userCertificateValidationCallback, LocalCertificateSelectionCallback userCertificateSelectionCallback)
        {
            if (secure)
                throw new NotSupportedException("The M2Mqtt stand-in speaks plain TCP only");
            this.brokerHostName = brokerHostName;
            this.brokerPort = brokerPort;
            connection.MessageReceived += (topic, payload, qos, retain) =>
            {
                MqttMsgPublishEventHandler handler = MqttMsgPublishReceived;
                if (handler != null)
                    handler(this, new MqttMsgPublishEventArgs(topic, payload));
            };
        }

        public bool IsConnected { get { return connection.IsConnected; } }

        /// <summary>Connects with a clean session and a 60 s keep-alive; returns the CONNACK code
        /// (0 = accepted). Throws when the broker can't be reached.</summary>
        public byte Connect(string clientId, string username, string password)
        {
            return connection.Connect(brokerHostName, brokerPort, clientId, username, password, true, 60);
        }

        public ushort Publish(string topic, byte[] message, byte qosLevel, bool retain)
        {
            return connection.Publish(topic, message, qosLevel, retain);
        }

        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            if (topics == null || qosLevels == null || topics.Length == 0 || topics.Length != qosLevels.Length)
                throw new ArgumentException("Topics and QoS levels must be non-empty and of the same length");
            return connection.Subscribe(topics, qosLevels);
        }
    }
}
