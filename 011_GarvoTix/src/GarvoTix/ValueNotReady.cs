using System;

namespace GarvoTix
{
    /// <summary>
    /// Thrown when the value of a component has not been received yet
    /// </summary>
    public class ValueNotReady : Exception
    {
        public Component component;

        public ValueNotReady(Component c) : base("Value not ready" + (c != null ? ": " + c.name : ""))
        {
            component = c;
        }

        public ValueNotReady(string message, Exception inner, Component c) : base(message, inner)
        {
            component = c;
        }
    }
}
