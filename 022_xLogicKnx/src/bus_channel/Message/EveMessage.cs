/*
 * Wraps a JSON object or array as a message tagged with a MessageFunction, and compares two
 * messages by the text of their JSON alone.
 */
using Newtonsoft.Json.Linq;

namespace bus_channel.Message
{
    public class EveMessage : IMessage
    {
        public MessageFunction function;

        public EveMessage(JObject message, MessageFunction function) : base(message)
        {
            this.function = function;
        }

        public EveMessage(JArray message, MessageFunction function) : base(message)
        {
            this.function = function;
        }

        public override string ToString()
        {
            return message.ToString();
        }

        /// <summary>
        /// The function tag is ignored, so messages with equal JSON but different functions are
        /// equal; a null on either side, even on both, gives false.
        /// </summary>
        public static bool operator ==(EveMessage c1, EveMessage c2)
        {

            if (ReferenceEquals(c1, null) || ReferenceEquals(c2, null)) return false;
            else if (c1.ToString() == c2.ToString()) return true;
            else return false;
        }

        public static bool operator !=(EveMessage c1, EveMessage c2)
        {
            // Mirrors ==, so a null on either side gives true.
            if (ReferenceEquals(c1, null) || ReferenceEquals(c2, null)) return true;
            else if (c1.ToString() == c2.ToString()) return false;
            return true;
        }
    }
}
