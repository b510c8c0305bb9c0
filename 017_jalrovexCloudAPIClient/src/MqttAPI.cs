/*
 * Fetches MQTT connection credentials from the cloud API and publishes messages through it.
 * GetMqttConnectionInfo sends an authenticated GET to "mqtt" and deserializes the reply into this
 * class. PublishMessage serializes an MqttMessage and posts it to the same path without a token.
 */
using Newtonsoft.Json;
using System;

namespace jalrovex.Cloud.API.Client
{
    public class MqttAPI
    {
        [JsonProperty(PropertyName = "clientUUID")] public string ClientUUID { set; get; }
        [JsonProperty(PropertyName = "username")] public string Username { set; get; }
        [JsonProperty(PropertyName = "password")] public string Password { set; get; }
        [JsonProperty(PropertyName = "issuedAt")] public DateTime IssuedAt { set; get; }
        [JsonProperty(PropertyName = "validTo")] public DateTime ValidTo { set; get; }

        /// <summary>
        /// Returns null for a missing token, an empty body (which any non-200 status produces) or
        /// JSON that fails to parse.
        /// </summary>
        public static MqttAPI GetMqttConnectionInfo(TokenAPI token)
        {
            var request = new JalriRixRequest()
            {
                ApiURL = $"mqtt",
                Body = "",
            };

            if (token == null || string.IsNullOrEmpty(token.Token))
            {
                return null;
            }
            var response = JalriRix.GetRequest(request, token);
            try
            {
                if (response != null && !string.IsNullOrEmpty(response.Body))
                {
                    return FromJSON(response.Body);
                }
                return null;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The numeric values match the MQTT QoS levels 0, 1 and 2.
        /// </summary>
        public enum MqttQualityOfServiceLevel
        {
            AtMostOnce = 0,
            AtLeastOnce = 1,
            ExactlyOnce = 2
        }

        public class MqttMessage
        {
            public MqttMessage() { }

            /// <summary>
            /// Copies each field of message. Payload is an array, so the copy shares the same byte
            /// array rather than duplicating it. A null message leaves the defaults, QoS AtMostOnce
            /// and Retain false.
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

            [JsonProperty(PropertyName = "Topic")] public string Topic { set; get; }
            /// <summary>
            /// Newtonsoft.Json writes a byte array as a base64 string, not as an array of numbers.
            /// </summary>
            [JsonProperty(PropertyName = "Payload")] public byte[] Payload { set; get; }
            [JsonProperty(PropertyName = "QualityOfServiceLevel")] public MqttQualityOfServiceLevel QualityOfServiceLevel { set; get; } = MqttQualityOfServiceLevel.AtMostOnce;
            [JsonProperty(PropertyName = "Retain")] public bool Retain { set; get; } = false;
        }

        public static bool PublishMessage(MqttMessage message)
        {
            var request = new JalriRixRequest()
            {
                ApiURL = $"mqtt",
                Body = JsonConvert.SerializeObject(message)
            };
            // A null token is passed, so PostRequest sends no Authorization header.
            var response = JalriRix.PostRequest(request, null);
            try
            {
                // Success means the body is exactly "true". A body such as "True" or " true"
                // counts as failure, and so does any non-200 status, since its body is left empty.
                // A null message serializes to "null", which is still sent.
                if (response != null && !string.IsNullOrEmpty(response.Body))
                {
                    return response.Body == "true";
                }
                return false;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public static MqttAPI FromJSON(string json) => JsonConvert.DeserializeObject<MqttAPI>(json);

        public string ToJSON() => JsonConvert.SerializeObject(this);

    }
}
