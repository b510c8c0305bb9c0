/*
 * Defines an SDK message type and QoS enum that mirror MQTTnet's, along with topic suffix
 * constants and a conversion to MQTTnet's message type.
 */
using MQTTnet;

namespace jalrovex.SDK.EVE.MQTT
{
    /// <summary>
    /// Values match the MQTT QoS levels 0, 1 and 2; both MqttClient and ToMqttApplicationMessage
    /// convert by numeric cast, so the values must stay aligned.
    /// </summary>
    public enum MqttQualityOfServiceLevel
    {
        AtMostOnce = 0,
        AtLeastOnce = 1,
        ExactlyOnce = 2
    }

    public class MqttMessage
    {

        /// <summary>
        /// Each constant begins with a slash, so appending one to a base topic adds one topic
        /// level.
        /// </summary>
        public const string TOPIC_PATH_ACK = "/ACK";
        public const string TOPIC_PATH_WRITE = "/W";
        public const string TOPIC_PATH_SERVER_WRITE = "/SERVER_W";

        public const string TOPIC_SHELL_COMMAND_REQUEST = "/ShellCommandRequest";
        public const string TOPIC_SHELL_COMMAND_RESPONSE = "/ShellCommandResponse";


        public const string TOPIC_QUERY_COMPONENT_STATUS_REQUEST = "/QUERY_COMPONENT_STATUS_REQUEST";
        public const string TOPIC_QUERY_COMPONENT_STATUS_RESPONSE = "/QUERY_COMPONENT_STATUS_RESPONSE";
        public string Topic { get; set; }
        public byte[] Payload { get; set; }

        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }
        public bool Retain { get; set; }

        #region Constructur
        public MqttMessage()
        {
        }
        /// <summary>
        /// Copies all four properties, sharing the Payload array reference rather than cloning it;
        /// a null argument gives an empty message.
        /// </summary>
        public MqttMessage(MqttMessage message)
        {
            if (message != null)
            {
                Topic = message.Topic;
                Payload = message.Payload;
                QualityOfServiceLevel = message.QualityOfServiceLevel;
                Retain = message.Retain;
            }
        }
        #endregion

        #region Private Method


        #endregion

        #region Public Method

        /// <summary>
        /// Builds a new MQTTnet message with the same topic, payload array and retain flag, and the
        /// QoS cast by value.
        /// </summary>
        public MqttApplicationMessage ToMqttApplicationMessage()
        {
            return new MqttApplicationMessage
            {
                Payload = this.Payload,
                Retain = this.Retain,
                Topic = this.Topic,
                QualityOfServiceLevel = (MQTTnet.Protocol.MqttQualityOfServiceLevel)this.QualityOfServiceLevel
            };
        }
        #endregion
    }
}
