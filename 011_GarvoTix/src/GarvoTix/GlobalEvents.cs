using System;

namespace GarvoTix
{
    /// <summary>
    /// Program-wide notices (e.g. "All plugins ready to start", "Reload quit")
    /// </summary>
    public static class GlobalEvents
    {
        public class GlobaleEventArgs : EventArgs
        {
            public string Message;
            public object Data;

            public GlobaleEventArgs(string message, object data)
            {
                Message = message;
                Data = data;
            }
        }

        public static event EventHandler<GlobaleEventArgs> globalEventsHandler;

        public static void publish(object sender, string message, object data)
        {
            EventHandler<GlobaleEventArgs> h = globalEventsHandler;
            if (h != null) h(sender, new GlobaleEventArgs(message, data));
        }
    }
}
