using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace UDPClientDebugger
{
    /// <summary>
    /// Blocking UDP listener that reports each datagram, timeout and receive error through
    /// onMessage.
    /// </summary>
    class UDPServer
    {
        private int _port = 10000;
        private int _timeout = 1000;
        private UDPServerEvent _onMessage = null;

        private UdpClient newsock = null;
        private Socket client = null;

        public UDPServer(int port = 10000, int timeout = 1000)
        {
            _port = port;
            _timeout = timeout;
        }

        /// <summary>
        /// The handler is read on every event, so it may be swapped while the loop runs; it is
        /// invoked on the thread that called Start.
        /// </summary>
        public UDPServerEvent onMessage
        {
            get
            {
                return _onMessage;
            }
            set
            {
                _onMessage = value;
            }
        }

        /// <summary>
        /// Every exception inside the loop is caught; the call returns once Stop releases the socket,
        /// or on a failure before the loop, such as the port already in use.
        /// </summary>
        public void Start()
        {
            try
            {
                // Releases any earlier socket first so a repeated Start can bind the same port.
                Stop();
                IPEndPoint ipep = new IPEndPoint(IPAddress.Any, _port);

                newsock = new UdpClient(ipep);
                client = newsock.Client;
                // With the default 1000 ms, an idle port yields a Timeout event about once a
                // second; 0 would block with no timeout.
                client.ReceiveTimeout = _timeout;
                // Receive overwrites this with the remote endpoint of each datagram.
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);

                Console.WriteLine("[" + this + "][UDP]");

                UdpClient sock = newsock;
                while (newsock == sock)
                {
                    try
                    {
                        byte[] data = sock.Receive(ref sender);
                        parse_frame(data);
                    }
                    catch (SocketException e)
                    {
                        if (e.SocketErrorCode == SocketError.TimedOut)
                        {
                            if (_onMessage != null)
                            {
                                _onMessage(e.Message, EUDPMessageType.Timeout);
                            }
                        }
                        else if (e.SocketErrorCode != SocketError.TimedOut)
                        {
                            if (_onMessage != null)
                            {
                                _onMessage(e.Message, EUDPMessageType.Error);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (_onMessage != null)
                        {
                            _onMessage(e.Message, EUDPMessageType.Error);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public void Stop()
        {
            if (newsock != null)
            {
                newsock.Close();
                newsock = null;
            }
            if (client != null)
            {
                // Client belongs to newsock, which Close has already released; Dispose may be
                // called again without harm.
                client.Dispose();
                client = null;
            }
        }
        private void parse_frame(Byte[] data)
        {
            // Null or empty datagrams raise no event.
            if (data == null)
            {
                return;
            }
            else if (data.Length == 0)
            {
                return;
            }
            // Bytes that are not valid UTF-8 decode to replacement characters rather than failing.
            String str = Encoding.UTF8.GetString(data);
            if (_onMessage != null)
            {
                _onMessage(str, EUDPMessageType.Message);
            }
        }
    }
}
