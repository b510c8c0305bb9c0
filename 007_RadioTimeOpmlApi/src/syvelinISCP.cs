using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace syvelin
{
    /// <summary>
    /// eISCP client (TCP) used by msEISCPServer. Every packet is "ISCP", header size (16), data
    /// size, version 1 and three reserved bytes, followed by the data: "!1" + command + "\r" when
    /// sending. A reader thread connects, raises onConnected, then raises onMessageReceived with
    /// the data of each packet received (for example "!1PWR01\x1a\r\n"); a lost connection is
    /// opened again after a pause until Stop.
    /// </summary>
    public class syvelinISCP
    {
        public event syvelinISCPConnectionEvent onConnected;
        public event syvelinISCPMessageEvent onMessageReceived;

        private const int HeaderSize = 16;
        private const int ReconnectDelay = 5000;

        private string _ip = "";
        private int _port = 60128;
        private System.Net.Sockets.TcpClient _client = null;
        private NetworkStream _stream = null;
        private Thread _reader = null;
        private readonly object _sendLock = new object();
        private volatile bool _stop = false;

        public void Start(string ip, int port)
        {
            _ip = ip;
            _port = port;
            _stop = false;
            _reader = new Thread(readLoop);
            _reader.IsBackground = true;
            _reader.Start();
        }

        public void Stop()
        {
            _stop = true;
            closeConnection();
        }

        public void SendCommand(string command)
        {
            byte[] data = Encoding.ASCII.GetBytes("!1" + command + "\r");
            byte[] packet = new byte[HeaderSize + data.Length];
            Encoding.ASCII.GetBytes("ISCP").CopyTo(packet, 0);
            writeInt32(packet, 4, HeaderSize);
            writeInt32(packet, 8, data.Length);
            packet[12] = 1;
            data.CopyTo(packet, HeaderSize);

            lock (_sendLock)
            {
                NetworkStream stream = _stream;
                if (stream == null)
                {
                    Console.WriteLine("[syvelinISCP] not connected, " + command + " not sent");
                    return;
                }
                stream.Write(packet, 0, packet.Length);
            }
        }

        private void readLoop()
        {
            while (!_stop)
            {
                try
                {
                    System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient();
                    client.Connect(_ip, _port);
                    lock (_sendLock)
                    {
                        _client = client;
                        _stream = client.GetStream();
                    }
                    if (onConnected != null)
                        onConnected();

                    byte[] header = new byte[HeaderSize];
                    while (!_stop)
                    {
                        readExactly(header, 0, HeaderSize);
                        if (Encoding.ASCII.GetString(header, 0, 4) != "ISCP")
                            throw new Exception("eISCP header expected");
                        int headerSize = readInt32(header, 4);
                        int dataSize = readInt32(header, 8);
                        if (headerSize > HeaderSize)
                            readExactly(new byte[headerSize - HeaderSize], 0, headerSize - HeaderSize);
                        byte[] data = new byte[dataSize];
                        readExactly(data, 0, dataSize);
                        if (onMessageReceived != null)
                            onMessageReceived(Encoding.ASCII.GetString(data));
                    }
                }
                catch (Exception ex)
                {
                    if (!_stop)
                        Console.WriteLine("[syvelinISCP] " + _ip + ":" + _port + " " + ex.Message);
                }
                closeConnection();
                for (int waited = 0; waited < ReconnectDelay && !_stop; waited += 100)
                    Thread.Sleep(100);
            }
        }

        private void readExactly(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int n = _stream.Read(buffer, offset, count);
                if (n <= 0)
                    throw new Exception("connection closed");
                offset += n;
                count -= n;
            }
        }

        private void closeConnection()
        {
            lock (_sendLock)
            {
                if (_client != null)
                    _client.Close();
                _client = null;
                _stream = null;
            }
        }

        private static void writeInt32(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static int readInt32(byte[] buffer, int offset)
        {
            return (buffer[offset] << 24) | (buffer[offset + 1] << 16) | (buffer[offset + 2] << 8) | buffer[offset + 3];
        }
    }
}
