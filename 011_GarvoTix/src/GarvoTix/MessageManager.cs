using System;
using System.Collections.Concurrent;
using System.Threading;

namespace GarvoTix
{
    /// <summary>
    /// Queue of the bus messages: each message is delivered to to.busChangeEvent in the order it
    /// was added, on one worker thread
    /// </summary>
    public static class MessageManager
    {
        static BlockingCollection<Message> queue = new BlockingCollection<Message>();
        static Thread worker;
        static object workerLock = new object();

        public static void add(string sender, Component from, Component to, object value, Component.eChangeType changeType)
        {
            Message msg = new Message();
            msg.sender = sender;
            msg.from = from;
            msg.to = to;
            msg.value = value;
            msg.previousValue = to != null ? to.previousValue : null;
            msg.changeType = changeType;
            lock (workerLock)
            {
                if (worker == null)
                {
                    worker = new Thread(deliver);
                    worker.IsBackground = true;
                    worker.Name = "MessageManager";
                    worker.Start();
                }
            }
            queue.Add(msg);
        }

        static void deliver()
        {
            foreach (Message msg in queue.GetConsumingEnumerable())
            {
                try
                {
                    if (msg.to != null) msg.to.busChangeEvent(msg);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
            }
        }
    }
}
