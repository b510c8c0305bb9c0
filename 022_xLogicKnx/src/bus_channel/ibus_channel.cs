/*
 * Abstract bus channel component whose subclasses connect and disconnect, start and stop, take a
 * JSON setup object, send one message and accept a batch. The BaseComponent base is handed null.
 */
using bus_channel.Message;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using xknx.mediator;

namespace bus_channel
{
    public abstract class ibus_channel : BaseComponent
    {
        protected ibus_channel() : base(null)
        {
        }

        public abstract void Connect();
        public abstract void Disconnect();
        public abstract void Start();
        public abstract void Stop();
        public abstract void Setup(JObject setup);
        public abstract void Send(IMessage message);
        public abstract void AcceptMessages (List<IMessage> messages);


    }
}
