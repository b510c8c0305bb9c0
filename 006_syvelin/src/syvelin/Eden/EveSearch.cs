using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Net.Sockets;

namespace syvelin.Eden
{
    public class EveSearch
    {
        /// <summary>
        /// Invoked on the receive thread once per reply; address is the datagram's source, and
        /// missing fields arrive as empty strings.
        /// </summary>
        public delegate void PrtOnFoundCallback(EveSearch sender, IPAddress address, string type, string licenseID, string serverName);

        /// <summary>
        /// Serves both as the send interval and as the longest single wait for a reply; both
        /// threads read it on every loop, so a change applies from their next wait.
        /// </summary>
        public int msSearchTime 
        { 
            get
            {
                return m_msSearchTime;
            }
            set
            {
                m_msSearchTime = value;
            }
        }
        /// <summary>
        /// Setting this with a plain assignment drops the queueing handler that the constructor
        /// added.
        /// </summary>
        public PrtOnFoundCallback onFoundCallback
        {
            get
            {
                return m_onFoundCallback;
            }
            set
            {
                m_onFoundCallback = value;
            }
        }

        private volatile int m_msSearchTime = 1000;
        private PrtOnFoundCallback m_onFoundCallback = null;

        /// <summary>
        /// Stays null unless the constructor was asked to queue events; DequeueEvent and
        /// DeleteAllEvents then do nothing.
        /// </summary>
        private Queue<IEveEvent> m_queueEvents = null;
        private byte[] m_question = null;
        /// <summary>
        /// Guards m_queueEvents between the receive thread, which enqueues, and the callers of
        /// DequeueEvent and DeleteAllEvents.
        /// </summary>
        private Mutex m_safeAccess = new Mutex();
        private UdpClient m_client = null;
        private UdpClient m_server = null;
        private IPEndPoint m_localep = null;
        private IPAddress m_multicastaddressclient = null;
        private IPAddress m_multicastaddressserver = null;
        private IPEndPoint m_remoteep = null;
        /// <summary>
        /// An unfinished BeginReceive carried from one Receive call to the next, so a timeout never
        /// starts a second overlapping receive.
        /// </summary>
        private IAsyncResult m_pendingReceive = null;

        private Thread m_threadSend = null;
        private Thread m_threadReceive = null;
        private ManualResetEvent m_exitSend = null;
        private ManualResetEvent m_exitReceive = null;

        public EveSearch(bool useQueueEvents = false)
        {
            try
            {
                m_question = Encoding.UTF8.GetBytes("eve-wa-doko-desu-ka");

                if (useQueueEvents == true)
                {
                    m_queueEvents = new Queue<IEveEvent>();
                    // Added with +=, so a handler that a caller later adds with += runs after the
                    // enqueue; the address is stored in its string form.
                    onFoundCallback += (EveSearch sender, IPAddress address, string type, string licenseID, string serverName) =>
                    {
                        bool res = m_safeAccess.WaitOne();
                        m_queueEvents.Enqueue(new EveEventFound(address.ToString(), type, licenseID, serverName));
                        if (res == true)
                        {
                            m_safeAccess.ReleaseMutex();
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Returns the oldest queued event, or null when queueing is off or the queue is empty;
        /// callers poll until they get null.
        /// </summary>
        public IEveEvent DequeueEvent()
        {
            IEveEvent e = null;
            try
            {
                if(m_queueEvents != null)
                {
                    bool res = m_safeAccess.WaitOne();
                    if (m_queueEvents.Count > 0)
                    {
                        e = m_queueEvents.Dequeue();
                    }
                    if (res == true)
                    {
                        m_safeAccess.ReleaseMutex();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return e;
        }

        /// <summary>
        /// Stop calls this, so Found events still queued are discarded on Stop or restart; an
        /// ObjectDisposedException is ignored without logging.
        /// </summary>
        public void DeleteAllEvents()
        {
            try
            {
                if(m_queueEvents != null)
                {
                    bool res = m_safeAccess.WaitOne();
                    m_queueEvents.Clear();
                    if(res == true)
                    {
                        m_safeAccess.ReleaseMutex();
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Calling Stop first means a second Start replaces the earlier sockets and threads instead
        /// of adding to them.
        /// </summary>
        public void Start()
        {
            try
            {
                Stop();

                // create server
                m_server = new UdpClient();
                m_server.MulticastLoopback = false;
                m_server.ExclusiveAddressUse = false;
                m_server.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                m_server.ExclusiveAddressUse = false;
                m_localep = new IPEndPoint(IPAddress.Any, 17000);
                m_server.Client.Bind(m_localep);
                m_multicastaddressserver = IPAddress.Parse("226.0.0.1");
                m_server.JoinMulticastGroup(m_multicastaddressserver);

                m_threadReceive = new Thread(thread_receive);
                m_exitReceive = new ManualResetEvent(false);

                m_client = new UdpClient();
                m_client.MulticastLoopback = false;
                // With loopback off, this host's own questions are not delivered back to it; a Ttl
                // of 5 limits the multicast to five router hops.
                m_client.Ttl = 5;
                m_multicastaddressclient = IPAddress.Parse("226.0.0.1");
                m_client.JoinMulticastGroup(m_multicastaddressclient);
                m_remoteep = new IPEndPoint(m_multicastaddressclient, 17000);

                m_threadSend = new Thread(thread_send);
                m_threadReceive = new Thread(thread_receive);
                m_exitSend = new ManualResetEvent(false);

                // start threads

                m_threadSend.Start();
                m_threadReceive.Start();
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        public void Stop()
        {
            try
            {
                // stop both threads

                if (m_exitSend != null)
                {
                    // The send loop waits on this handle, so setting it wakes the loop at once and
                    // the Join below returns promptly.
                    m_exitSend.Set();
                }
                if (m_threadSend != null)
                {
                    m_threadSend.Join();
                }
                // close client
                if (m_client != null)
                {
                    m_client.Close();
                }

                if (m_client != null)
                {
                    m_exitReceive.Set();
                }
                // close server
                if (m_server != null)
                {
                    // Closing the server ends the pending receive; Receive swallows the resulting
                    // ObjectDisposedException, so the receive loop reaches its exit check and the
                    // Join can return.
                    m_server.Close();
                }
                if (m_threadReceive != null)
                {
                    m_threadReceive.Join();
                }

                m_client = null;
                m_server = null;
                m_localep = null;
                m_multicastaddressclient = null;
                m_multicastaddressserver = null;
                m_remoteep = null;
                m_pendingReceive = null;
                m_threadSend = null;
                m_threadReceive = null;
                m_exitSend = null;
                m_exitReceive = null;
                DeleteAllEvents();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Sends one question datagram; it does nothing before Start or after Stop, and failures
        /// are written to the console rather than thrown.
        /// </summary>
        public void Send()
        {
            try
            {
                if (m_client != null)
                {
                    m_client.Send(m_question, m_question.Length, m_remoteep);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private void Receive()
        {
            try
            {
                // Waits at most msSearchTime for one datagram. If nothing arrives in time, the
                // pending receive is kept and waited on again by the next loop.
                IAsyncResult ar = m_pendingReceive ?? m_server.BeginReceive(null, null);
                m_pendingReceive = ar;
                ar.AsyncWaitHandle.WaitOne(m_msSearchTime);
                if (ar.IsCompleted == true)
                {
                    m_pendingReceive = null;
                    // EndReceive overwrites m_localep with the sender's endpoint, and that is
                    // where the reported address comes from.
                    byte[] data = m_server.EndReceive(ar, ref m_localep);
                    // Field 0 is ignored, and fields 1 to 3 give type, license and name:
                    // 'x|srv|L1|Hall' yields srv, L1, Hall, while a reply with no '|' yields three
                    // empty strings.
                    string[] arrayString = Encoding.UTF8.GetString(data).Split('|');
                    string type = "";
                    string license = "";
                    string name = "";
                    if (arrayString.Length > 1)
                        type = arrayString[1];
                    if (arrayString.Length > 2)
                        license = arrayString[2];
                    if (arrayString.Length > 3)
                        name = arrayString[3];

                    if (m_onFoundCallback != null)
                    {
                        // The handler runs on the receive thread, so a slow handler delays the
                        // next receive.
                        m_onFoundCallback(this, m_localep.Address, type, license, name);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // does not matter, just catch in order exit thread clean
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private void thread_send()
        {
            // WaitOne returns false after msSearchTime with no signal, so a question goes out
            // about every msSearchTime ms until Stop sets m_exitSend; the first one goes out after
            // one interval, not at once.
            while (m_exitSend.WaitOne(m_msSearchTime) == false)
            {
                try
                {
                    Send();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
        }

        private void thread_receive()
        {
            try
            {
                // Checks the exit signal with a 1 ms wait between receives; the real pacing comes
                // from the msSearchTime wait inside Receive.
                while (m_exitReceive.WaitOne(1) == false)
                {
                    try
                    {
                        Receive();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
