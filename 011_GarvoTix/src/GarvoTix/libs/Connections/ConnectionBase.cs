/*
 * Base for connections. Subclasses override the virtual Connect and Send methods, which here do
 * nothing or return false or null, and feed incoming bytes into the receivedData queue. Consumers
 * pull messages from that queue with the TryGet methods or GetNextMessage, or subscribe to the
 * dataReceived, connected and disconnected events that subclasses raise through the On methods.
 * Enqueuing and raising dataReceived are separate calls, so a message added with
 * Add_Message_From_Connection does not reach event subscribers by itself.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Concurrent;using System.Text;
namespace GarvoTix.libs.Connections
{
    public class ConnectionBase
    {

        public enum eConnectionType
        {

            asyncronous = 0,
            syncronousWithAnswer = 1,
            syncronousWithoutAnswer = 2
        }

        /// <summary>
        /// Public, so code outside the class can also enqueue or drain it; Count reports its
        /// length.
        /// </summary>
        public ConcurrentQueue<ReceiveEventArgs> receivedData = new ConcurrentQueue<ReceiveEventArgs>();
        protected ConcurrentQueue<Byte[]> sendCommandQueue = new ConcurrentQueue<byte[]>();

        private String error = "";

        public eConnectionType connectionType = eConnectionType.syncronousWithAnswer;
        
      

        public event dataReceivedHandler dataReceived;

        public event EventHandler<EventArgs> connected;

        public event EventHandler<EventArgs> disconnected;

        public int Count()
        {
            return receivedData.Count;
        }


        public void OnDataReceived(ReceiveEventArgs msg)
        {
            if (dataReceived != null) dataReceived(msg);
        }

        public void OnConnect()
        {
            // Both events are raised with a null sender and null args, so handlers must not rely
            // on either.
            if (connected != null) connected(null, null);
        }

        public void OnDisconnect()
        {
            if (disconnected != null) disconnected(null, null);
        }

        public void Add_Message_From_Connection(ReceiveEventArgs msg)
        {
            receivedData.Enqueue(msg);
        }

        public void TryGet_Message_From_Connection(out string result)
        {
            ReceiveEventArgs msg = null; ;
            receivedData.TryDequeue(out msg);
            // An empty queue gives null. Otherwise the bytes are decoded with Encoding.Default,
            // which depends on the runtime platform.
            if (msg != null) result = msg.toString();
            else result = null;
        }

        public void TryGet_Message_From_Connection(out byte[] result)
        {
            ReceiveEventArgs msg = null;
            // TryDequeue checks and removes in one step, so a concurrent reader cannot leave msg
            // unset here.
            if (receivedData.TryDequeue(out msg))
            {
                result = msg.data;
            }
            else
            {
                result = null;
            }
        }

        public void Clear_Message_From_Connection()
        {
            // Replaces the queue with a new empty one instead of draining it, so anything still
            // queued is dropped.
            receivedData = new ConcurrentQueue<ReceiveEventArgs>();
        }

        /// <summary>
        /// Polls every 5 ms and returns the first queued message, or null once the budget runs out.
        /// </summary>
        public async Task<ReceiveEventArgs> GetNextMessage(int timeoutMs)
        {
            ReceiveEventArgs ret = null;
            DateTime start = DateTime.UtcNow;

            while (true)
            {
                try
                {
                    if (receivedData.Count > 0)
                    {
                        receivedData.TryDequeue(out ret);
                        break;
                    }
                    else
                    {
                        await Task.Delay(TimeSpan.FromMilliseconds(5));
                        // The budget is counted down by 5 per poll rather than measured against
                        // the clock. With timeoutMs 12 it goes 7, 2, -3, so three polls run before
                        // null is returned.
                        timeoutMs -= 5;
                        if (timeoutMs < 0) break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("problema");
                }
            }

            return ret;
        }


        public class ReceiveEventArgs : EventArgs
        {

            public byte[] data { get; set; }

            public DateTime time { get; set; }

            public ReceiveEventArgs(byte[] msg)
            {
                // time is stamped in local time when the object is built, not when it is dequeued.
                data = msg; time = DateTime.Now;
            }

            public String toString()
            {
                return Encoding.Default.GetString(data);
            }
        }

        public enum eConnectionState
        {
            connected,
            disconnected
        }

        public enum eErrorState
        {
            ok,
            error
        }

        public delegate void dataReceivedHandler(ReceiveEventArgs msg);

        public virtual void Init()
        {

        }

        public virtual Boolean Connect(object parameters)
        {
            // The base isConnected always returns false, so Connect reports failure unless a
            // subclass overrides one of them.
            return isConnected();
        }

        public virtual Boolean Disconnect()
        {
            return true;
        }

        public virtual Boolean isConnected()
        {
            return false;
        }

        public virtual void Send(byte[] msg)
        {

        }

        public virtual void Send(String msg)
        {

        }

        public virtual void SendLine(String msg)
        {

        }

        public virtual byte[] Send(byte[] msg, int timeOut)
        {

            return null;

        }

        public virtual String SendLine(String msg, int timeOut)
        {
            return null;
        }

        public virtual String Send(String msg, int timeOut)
        {

            return null;
        }

        public virtual void DataReceived()
        {

        }
    }
}
