/*
 * Runs a TCP link to a device and turns the replies into whole messages. Connect reads "IP" and
 * "Port" from a dynamic parameter object, opens a TcpClient with a 2000 ms connect wait and starts
 * a background thread that polls the stream. The Send overloads write bytes or ASCII text and set
 * waitForAnswer. Only while that flag is set does the polling thread collect the available bytes
 * into one message, queue it with Add_Message_From_Connection and raise OnDataReceived. The timed
 * overloads clear that queue, send, and then poll it until a reply arrives or time runs out. The
 * busy semaphore lets only one timed request run at a time, and disconnectedFlag, shared by both
 * threads, is what isConnected reports.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GarvoTix.libs.Connections
{
    public class EthernetConnection : ConnectionBase
    {
        TcpClient client;
        NetworkStream networkStream;
        /// <summary>
        /// Starts true, so isConnected is false before the first connect. It turns false on a
        /// successful connect or on received data. It turns true on close, on an exception in the
        /// reader, or after 5 s without data while a reply is awaited.
        /// </summary>
        bool disconnectedFlag = true;
        dynamic connectionParameter;
        delEVEDebug _debug;
        /// <summary>
        /// Set after a write. The reader skips reading while it is false and clears it once bytes
        /// arrive.
        /// </summary>
        bool waitForAnswer = false;
        Thread t;
        /// <summary>
        /// Time of the last connect or the last received data, used by the reader's 5000 ms silence
        /// check.
        /// </summary>
        DateTime disconnectedTimeout = DateTime.UtcNow;
        /// <summary>
        /// Initial and maximum count 1: one holder at a time, shared by all the timed Send and
        /// SendLine overloads.
        /// </summary>
        Semaphore busy = new Semaphore(1, 1);

        public delegate void delEVEDebug(string msg);
        public EthernetConnection(delEVEDebug debug)
        {
            _debug = debug;
        }


        public override bool isConnected()
        {

            return !disconnectedFlag;
        }
        public override bool Connect(dynamic parameters)
        {

            connectionParameter = parameters;
            // Stops the reader thread from an earlier Connect, so that one thread polls the
            // stream.
            if (t != null)
            {
                t.Abort();
            }
            try
            {
                _debug("Tentativo di connessione");
                IPAddress iP = IPAddress.Parse((string)connectionParameter["IP"]);
                // The port is parsed as Int32, so the full port range is accepted; parse errors are
                // only reported through _debug.
                TCPConnect(iP, Convert.ToInt32((string)connectionParameter["Port"]), 2000);
            }
            catch(Exception ex)
            {
                _debug(ex.Message);
            }
            // The reader thread starts even when the connect failed; the result, like isConnected,
            // reports the real state.
            t = new Thread(EventThreadFunction);
            t.Name = "EthernetConnection_Connect";
            t.Start();
            return isConnected();
        }


        /// <summary>
        /// Tears down the socket, stream and client in order. disconnectedFlag is set even when
        /// nothing was open.
        /// </summary>
        void closeConnection()
        {
            if (client != null)
            {
                try
                {
                    // Disconnect can throw on a socket that is not connected, so the error is
                    // ignored and cleanup goes on.
                    client.Client.Disconnect(false);
                }
                catch(Exception ex) { }
                client.Client.Dispose();
            }
            if (networkStream != null)
            {
                networkStream.Close();
            }
            if (client != null)
            {
                client.Close();
            }
            disconnectedFlag = true;
        }


        public override bool Disconnect()
        {
            closeConnection();
            return true;
        }

        /// <summary>
        /// Drops any earlier connection and waits up to timeout ms for the async connect. If the
        /// socket is still not connected, it returns false and disconnectedFlag stays true from
        /// closeConnection.
        /// </summary>
        public bool TCPConnect(IPAddress hostAddr, int hostPort, int timeout)
        {
            closeConnection();
            client = new TcpClient();

            IAsyncResult test = client.BeginConnect(hostAddr, hostPort, null, null);
            test.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(timeout));
            if (!client.Connected)
            {
                return false;
            }
            else
            {
                disconnectedFlag = false;
                // 100 ms limits make blocking reads and writes on this socket return or throw
                // quickly.
                client.ReceiveTimeout = 100;
                client.SendTimeout = 100;
                networkStream = client.GetStream();
                client.EndConnect(test);
                OnConnect();
                disconnectedTimeout = DateTime.UtcNow;
                disconnectedFlag = false;
                return true;
            }

        }

        /// <summary>
        /// Idle passes sleep 100 ms and continue, which skips the 1000 ms sleep at the bottom. A
        /// pass with an awaited reply ends with that extra second.
        /// </summary>
        void EventThreadFunction()
        {
            Console.WriteLine("thread nuovo");
            while (true)
            {
                try
                {
                    
                    // networkStream is null before the first successful connect. The exception is
                    // caught below, which sets disconnectedFlag, and the loop retries about every
                    // second.
                    if (networkStream.CanRead)
                    {
                        System.Threading.Thread.Sleep(100);
                        if (waitForAnswer == false)
                        {
                            continue;
                        }
                        byte[] buffer = new byte[client.ReceiveBufferSize];

                        using (MemoryStream m = new MemoryStream())
                        {
                            // Each chunk reads up to ReceiveBufferSize bytes. The 100 ms pause
                            // before each read lets the rest of a reply arrive, so a reply split
                            // over several packets becomes one message.
                            while (networkStream.DataAvailable)
                            {
                                System.Threading.Thread.Sleep(100);
                                int read = networkStream.Read(buffer, 0, buffer.Length);

                                if (read <= 0)
                                    break;
                                m.Write(buffer, 0, read);
                                disconnectedFlag = false;
                                disconnectedTimeout = DateTime.UtcNow;
                                waitForAnswer = false;
                            }
                            byte[] b = m.ToArray();
                            if (b.Length > 0)
                            {
                                EthernetConnection.ReceiveEventArgs r = new EthernetConnection.ReceiveEventArgs(b);
                                Add_Message_From_Connection(r);
                                OnDataReceived(r);
                            }
                            else
                            {
                                // Measured from the last connect or data, not from the send. For
                                // example, if data last came at 0 s and a request gets no answer,
                                // a pass at about 5.1 s marks the link down.
                                if ((DateTime.UtcNow - disconnectedTimeout).TotalMilliseconds > 5000)
                                {
                                    disconnectedFlag = true;
                                }
                            }
                        }
                        
                    }
                }
                catch(Exception ex)
                {
                    _debug(ex.Message);
                    disconnectedFlag = true;
                }
                System.Threading.Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// Returns silently when disconnected. Each byte is logged as two hex digits, so {0x1B,
        /// 0x40} logs "Sending : 1B 40 ". waitForAnswer is set only if the write does not throw.
        /// </summary>
        public override void Send(byte[] msg)
        {
            if (!isConnected()) return;
            try
            {
                networkStream.Write(msg, 0, msg.Length);
                string strTrc = "Sending : ";
                for (int i = 0; i < msg.Length; i++)
                {
                    strTrc = strTrc + msg[i].ToString("X2") + " ";
                }
                _debug(strTrc);
                waitForAnswer = true;
            }
            catch(Exception ex)
            {
                _debug("Error!\n" + ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Encoding.ASCII turns characters outside ASCII into '?'. Here waitForAnswer is set even
        /// after a failed write.
        /// </summary>
        public override void Send(string msgString)
        {
            if (!isConnected()) return;
            _debug("Sending : " + msgString);
            Byte[] msg = System.Text.Encoding.ASCII.GetBytes(msgString);
            try
            {
                networkStream.Write(msg, 0, msg.Length);
            }
            catch (Exception ex)
            {
                _debug("Error!\n" + ex.Message + "\n" + ex.StackTrace);
            }
            waitForAnswer = true;
        }

        public override void SendLine(string msg)
        {
            msg = msg + "\r\n";
            Send(msg);
        
        }

        /// <summary>
        /// Clears the queue first, so that an older reply is not returned. The loop then polls
        /// without sleeping until a reply appears or msTimeOut passes, and returns null on timeout.
        /// If the link is down, SendLine writes nothing and the call waits the full timeout, for
        /// example about 500 ms for msTimeOut 500.
        /// </summary>
        public override string SendLine(string msg, int msTimeOut)
        {
            busy.WaitOne();
            Clear_Message_From_Connection();
            SendLine(msg);

            DateTime start = DateTime.UtcNow;
            TimeSpan timeelapsed;
            string ret = null;
            do
            {
                TryGet_Message_From_Connection(out ret);
                if (ret != null)
                {
                    break;
                }
                timeelapsed = DateTime.UtcNow - start;
            } while (timeelapsed.TotalMilliseconds < msTimeOut);
            _debug(ret);
            busy.Release();
            return ret;
        }

        public override string Send(string msg, int msTimeOut)
        {
            // Waits until no other timed request holds the semaphore.
            busy.WaitOne();
            Clear_Message_From_Connection();
            Send(msg);

            // Same polling as the timed SendLine, but the text is sent without a line ending.
            DateTime start = DateTime.UtcNow;
            TimeSpan timeelapsed;
            string ret = null;
            do
            {
                TryGet_Message_From_Connection(out ret);
                if (ret != null)
                {
                    break;
                }
                timeelapsed = DateTime.UtcNow - start;
            } while (timeelapsed.TotalMilliseconds < msTimeOut);
            _debug(ret);
            // Released once the request is done, matching the wait above.
            busy.Release();
            return ret;
        }

        public override byte[] Send(byte[] msg, int msTimeOut)
        {
            // Like the string overloads, this one takes the busy semaphore.
            busy.WaitOne();
            Clear_Message_From_Connection();
            Send(msg);

            DateTime start = DateTime.UtcNow;
            TimeSpan timeelapsed;
            byte[] ret = null;
            do
            {
                TryGet_Message_From_Connection(out ret);
                if (ret != null)
                {
                    break;
                }
                timeelapsed = DateTime.UtcNow - start;
            } while (timeelapsed.TotalMilliseconds < msTimeOut);
            if (ret != null)
            {
                _debug(ret.ToString());
            }
            busy.Release();
            return ret;
        }
    }
}
