// Stand-in for the MQTTnet 4 message, topic-filter and option types the code uses (MQTTnet 4 has
// no net48 build served here). The client itself is in ManagedMqttClient.cs.
using System;
using System.Text;
using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Packets;
using MQTTnet.Protocol;

namespace MQTTnet.Protocol
{
    public enum MqttQualityOfServiceLevel
    {
        AtMostOnce = 0,
        AtLeastOnce = 1,
        ExactlyOnce = 2
    }
}

namespace MQTTnet.Packets
{
    public class MqttTopicFilter
    {
        public string Topic { get; set; }
        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }
    }
}

namespace MQTTnet
{
    public class MqttFactory
    {
    }

    public class MqttApplicationMessage
    {
        public string Topic { get; set; }
        public byte[] Payload { get; set; }
        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }
        public bool Retain { get; set; }
    }

    public class MqttApplicationMessageBuilder
    {
        readonly MqttApplicationMessage message = new MqttApplicationMessage();

        public MqttApplicationMessageBuilder WithTopic(string topic)
        {
            message.Topic = topic;
            return this;
        }

        public MqttApplicationMessageBuilder WithPayload(string payload)
        {
            message.Payload = payload == null ? new byte[0] : Encoding.UTF8.GetBytes(payload);
            return this;
        }

        public MqttApplicationMessage Build()
        {
            if (string.IsNullOrEmpty(message.Topic))
                throw new InvalidOperationException("Topic is not set.");
            return message;
        }
    }

    public class MqttTopicFilterBuilder
    {
        readonly MqttTopicFilter filter = new MqttTopicFilter();

        public MqttTopicFilterBuilder WithTopic(string topic)
        {
            filter.Topic = topic;
            return this;
        }

        public MqttTopicFilterBuilder WithQualityOfServiceLevel(MqttQualityOfServiceLevel qualityOfServiceLevel)
        {
            filter.QualityOfServiceLevel = qualityOfServiceLevel;
            return this;
        }

        public MqttTopicFilter Build()
        {
            if (string.IsNullOrEmpty(filter.Topic))
                throw new InvalidOperationException("Topic is not set.");
            return filter;
        }
    }
}

namespace MQTTnet.Client.Connecting
{
    /// <summary>CONNACK return codes (MQTTnet 3 kept this enum in this namespace, which 003 imports).</summary>
    public enum MqttClientConnectResultCode
    {
        Success = 0,
        UnsupportedProtocolVersion = 1,
        ClientIdentifierNotValid = 2,
        ServerUnavailable = 3,
        BadUserNameOrPassword = 4,
        NotAuthorized = 5
    }
}

namespace MQTTnet.Client.Disconnecting
{
    /// <summary>Why the connection ended (MQTTnet 3 kept this enum in this namespace, which 003 imports).</summary>
    public enum MqttClientDisconnectReason
    {
        NormalDisconnection = 0,
        UnspecifiedError = 128
    }
}

namespace MQTTnet.Client
{
    public class MqttClientOptions
    {
        public string ClientId { get; set; } = Guid.NewGuid().ToString("N");
        public string Server { get; set; }
        public int Port { get; set; } = 1883;
        public bool CleanSession { get; set; } = true;
        public TimeSpan KeepAlivePeriod { get; set; } = TimeSpan.FromSeconds(15);
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class MqttClientOptionsBuilder
    {
        readonly MqttClientOptions options = new MqttClientOptions();

        public MqttClientOptionsBuilder WithTcpServer(string server, int? port = null)
        {
            options.Server = server;
            options.Port = port ?? 1883;
            return this;
        }

        public MqttClientOptionsBuilder WithClientId(string value)
        {
            options.ClientId = value;
            return this;
        }

        public MqttClientOptionsBuilder WithKeepAlivePeriod(TimeSpan value)
        {
            options.KeepAlivePeriod = value;
            return this;
        }

        public MqttClientOptionsBuilder WithCleanSession(bool value = true)
        {
            options.CleanSession = value;
            return this;
        }

        public MqttClientOptionsBuilder WithCredentials(string username, string password)
        {
            options.Username = username;
            options.Password = password;
            return this;
        }

        public MqttClientOptions Build()
        {
            if (string.IsNullOrEmpty(options.Server))
                throw new InvalidOperationException("A channel must be set.");
            return options;
        }
    }

    public class MqttClientConnectResult
    {
        public MqttClientConnectResultCode ResultCode { get; set; }
    }

    public class MqttClientConnectedEventArgs : EventArgs
    {
        public MqttClientConnectedEventArgs(MqttClientConnectResult connectResult)
        {
            ConnectResult = connectResult;
        }

        public MqttClientConnectResult ConnectResult { get; private set; }
    }

    public class MqttClientDisconnectedEventArgs : EventArgs
    {
        public MqttClientDisconnectedEventArgs(MqttClientDisconnectReason reason, Exception exception)
        {
            Reason = reason;
            Exception = exception;
        }

        public MqttClientDisconnectReason Reason { get; private set; }
        public Exception Exception { get; private set; }
    }

    public class MqttApplicationMessageReceivedEventArgs : EventArgs
    {
        public MqttApplicationMessageReceivedEventArgs(string clientId, MqttApplicationMessage applicationMessage)
        {
            ClientId = clientId;
            ApplicationMessage = applicationMessage;
        }

        public string ClientId { get; private set; }
        public MqttApplicationMessage ApplicationMessage { get; private set; }
    }
}
