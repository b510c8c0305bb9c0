/*
 * MQTT message that keeps topic and payload strings next to a JSON object holding a "topic"
 * property and an optional "payload" property. It is built either from parsed JSON or from plain
 * strings, which are then turned into that JSON. ToString renders "topic -> payload", or just the
 * topic, and both equality operators compare that text.
 */
using Newtonsoft.Json.Linq;

namespace bus_channel.Message
{
    public class MqttMessage : IMessage
    {
        public string topic { get; private set; }
        public string payload { get; private set; }


        public MqttMessage(JObject message) : base(message)
        {
            JToken l;
            // A missing key leaves topic or payload null instead of throwing.
            if (message.TryGetValue("topic", out l)) topic = l.ToString();

            l = null;
            if (message.TryGetValue("payload", out l)) payload = l.ToString();
        }

        public MqttMessage(string topic, string payload) : base(CreateMessage(topic, payload))
        {
            this.topic = topic;
            this.payload = payload;
        }

        private static JObject CreateMessage (string topic, string payload = "")
        {
            JObject l = new JObject();

            l.Add(new JProperty("topic", topic));


            // A null or empty payload adds no "payload" property, so the JSON then holds only the
            // topic.
            if(payload != null && payload != "")
                l.Add(new JProperty("payload", payload));

            return l;
        } 

        public MqttMessage (string topic) : base(CreateMessage(topic, ""))
        {
            this.topic = topic;
        }

        public override string ToString()
        {
            // Topic "a/b" with payload "1" gives "a/b -> 1"; with no payload it gives just "a/b".
            // The text is read from the JSON, not from the properties.
            if (payload != null && payload != "")
                return message["topic"].ToString() + " -> " + message["payload"].ToString();

            return topic;
        }

        public static bool operator == (MqttMessage c1, MqttMessage c2)
        {

            // A null on either side, including both, makes == false and != true.
            if (ReferenceEquals(c1, null) || ReferenceEquals(c2, null)) return false;
            else if (c1.ToString() == c2.ToString()) return true;
            else return false;
        }

        public static bool operator !=(MqttMessage c1, MqttMessage c2)
        {
            if (ReferenceEquals(c1, null) || ReferenceEquals(c2, null)) return true;
            else if (c1.ToString() == c2.ToString()) return false;
            return true;
        }
    }
}
