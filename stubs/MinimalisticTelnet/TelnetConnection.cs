// Stand-in for the MinimalisticTelnet library: a TCP text connection with the members the
// IntesisWiFi plug-in uses (constructor that connects, WriteLine, Read). Telnet option bytes
// (IAC) sent by the peer are skipped.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MinimalisticTelnet
{
    public class TelnetConnection
    {
        private const byte IAC = 255;
        // Read waits this long for the first byte, then returns once no more bytes follow within
        // QuietMs.
        private const int TimeOutMs = 100;
        private const int QuietMs = 20;

        private readonly TcpClient tcpSocket;

        public TelnetConnection(string host, int port)
        {
            tcpSocket = new TcpClient(host, port);
        }

        public void WriteLine(string cmd)
        {
            byte[] data = Encoding.ASCII.GetBytes(cmd + "\r\n");
            tcpSocket.GetStream().Write(data, 0, data.Length);
        }

        /// <summary>
        /// Returns the text received so far ("" when nothing came within the timeout). Throws
        /// IOException when the peer has closed the connection.
        /// </summary>
        public string Read()
        {
            Socket s = tcpSocket.Client;
            StringBuilder sb = new StringBuilder();
            int wait = TimeOutMs;
            while (s.Poll(wait * 1000, SelectMode.SelectRead))
            {
                if (s.Available == 0)
                {
                    if (sb.Length > 0)
                        break;
                    throw new IOException("Connection closed by the remote host");
                }
                byte[] buffer = new byte[s.Available];
                int n = s.Receive(buffer);
                for (int i = 0; i < n; i++)
                {
                    if (buffer[i] == IAC && i + 2 < n)
                        i += 2;
                    else
                        sb.Append((char)buffer[i]);
                }
                wait = QuietMs;
            }
            return sb.ToString();
        }
    }
}
