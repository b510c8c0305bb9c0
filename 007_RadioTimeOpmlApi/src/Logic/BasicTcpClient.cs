/*
 * Runs a line-based ASCII TCP client on two background threads. Start launches a reader, which
 * connects, raises the OnConnection and OnReady hooks, then builds the stream reader and writer
 * and passes each received line to OnMessageReceived. It also launches a sender, which polls a
 * queue that Send fills and writes lines only once the writer exists, so lines queued during
 * OnReady wait instead of being lost. Derived classes override the three hooks and call Send.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.IO;


namespace Logic
{
    class BasicTcpClient
    {  

        public delegate void OnReadyPtr(BasicTcpClient oClient);
        public delegate void OnConnectionPtr(BasicTcpClient oClient,
                                             EConnectionState state, String msg);
        public delegate void OnReceivePtr(BasicTcpClient oClient,
                                          ref byte[] oFrame);
        public enum EConnectionState
        {
            OK = 0,
            CanNotReachTheHost,
            MaxClientsReached,
            AuthenticationFailed,
            Connecting,
            SocketError,
            InvalidData,
            CloseFromHost
        }
        /// <summary>
        /// Default connection settings grouped in a nested class; Start takes its host and port
        /// from its own arguments.
        /// </summary>
        private class Parameters
        {
            public String strHost = "localhost";
            public UInt16 usPort = 18000;
            public UInt64 ulMsTimeout = 30000;
            public Boolean bIsMonitor = true;
            public String strUserName = "localhost";
            public String strPassword = "localhost";
        }

        private StreamReader clientStreamReader;
        private StreamWriter clientStreamWriter;
        private NetworkStream networkStream;

        public OnReadyPtr OnReadyCallBack = null;
        public OnConnectionPtr OnConnectionCallBack = null;
        public OnReceivePtr OnMonitorFrameCallBack = null;

        String host;
        UInt16 port;


        Thread trd;
        Thread twr;
        Boolean stopThreads = false;

        List<String> sendingQueue = new List<String>();


        public BasicTcpClient()
        {
        }
        ~BasicTcpClient()
        {
            Stop();
        }

        /// <summary>
        /// Each call starts two more threads that share the same queue and overwrite host and port.
        /// </summary>
        public void Start(String  strHost,UInt16 usPort)
        {
            host = strHost;
            port = usPort;

           
                trd = new Thread(tcpClientRead);
                trd.Start();



                twr = new Thread(tcpClientSend);
                twr.Start();
           
        }

        

        public void tcpClientRead()
        {
            TcpClient client = new TcpClient();
            
            try { 
                client.Connect(host, port); 
               
                // Both hooks run on this reader thread before the stream exists, so a slow OnReady
                // delays the writer and the first read.
                OnConnection(EConnectionState.OK, "Connected");
                OnReady();

             

                networkStream = client.GetStream();

                clientStreamReader = new StreamReader(networkStream,Encoding.ASCII);
                clientStreamWriter = new StreamWriter(networkStream,Encoding.ASCII);
                

                // AutoFlush sends each WriteLine from the sender thread onto the socket at once
                // instead of buffering it.
                clientStreamWriter.AutoFlush = true;

                
                while (!stopThreads)
                {
                    try
                    {
                        // ReadLine returns null once the host closes, which ends the loop.
                        String responseData = clientStreamReader.ReadLine();
                        if (responseData == null) break;

                        OnMessageReceived(ref responseData);
                    }
                    catch (Exception e)
                    {
                        // A read error is logged and ends the loop just as a close from the host
                        // does; neither case raises a hook.
                        Console.WriteLine(e.Message+" "+(e.InnerException != null ? e.InnerException.Message : ""));
                       break;
                    }

                }


            }
            catch(Exception e)
            {
                // A failed Connect is caught here, so OnConnection never receives a failure state
                // from this method.
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// sendingQueue is a plain List shared with Send under a lock, and at most one line goes
        /// out per 150 ms pass.
        /// </summary>
        public void tcpClientSend()
        {
            while (!stopThreads) {
               
                lock (sendingQueue)
                if (sendingQueue.Count > 0 && clientStreamWriter != null)
                {
                    Console.WriteLine("Sending -> " + sendingQueue[0]);
                    // Peek, write and remove all happen under the lock, so Send cannot change the
                    // list in between.
                    clientStreamWriter.WriteLine(sendingQueue[0]);
                    sendingQueue.RemoveAt(0);
                    

                    
                }
                    // The sleep runs outside the lock, so Send is not blocked during the pause.
                    Thread.Sleep(150);
              
            }
        }
        public int Stop()
        {
            //This Break your thread
            if (trd != null) trd.Abort();
            // Aborts both threads without closing the stream or client; the finalizer also calls
            // this, and the result is always 0.
            if (twr != null) twr.Abort();
            return 0;
        }


        // To override in derivated class
        protected virtual void OnReady()
        {
            Console.WriteLine(this.ToString() + " Is Ready to work");
        }
        protected virtual void OnConnection(EConnectionState state, String msg)
        {
            Console.WriteLine("State:[" + state + "]" + msg);
        }
        protected virtual void OnMessageReceived(ref String msg)
        {
            Console.WriteLine(msg);
        }

        protected virtual void Send(String msg)
        {

            // Null lines are dropped; other lines are appended, so they go out in the order Send
            // was called.
            if (msg != null) lock (sendingQueue) sendingQueue.Add(msg);

        }
    }
}
