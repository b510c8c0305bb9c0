/*
 * Abstract base holding a message's JSON token, which each subclass renders through its own
 * ToString.
 */
using Newtonsoft.Json.Linq;

namespace bus_channel.Message
{
    public abstract class IMessage
    {
        public JToken message;
        public IMessage(JToken message)
        {
            this.message = message;
        }

        public abstract string ToString();
    }
}
