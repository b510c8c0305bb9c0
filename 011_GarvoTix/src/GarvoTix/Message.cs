using System;

namespace GarvoTix
{
    /// <summary>
    /// A change of value of a component coming from the bus
    /// </summary>
    public class Message
    {
        public string sender;
        public Component from;
        public Component to;
        public object value;
        public object previousValue;
        public Component.eChangeType changeType;
        public DateTime time = DateTime.Now;
    }
}
