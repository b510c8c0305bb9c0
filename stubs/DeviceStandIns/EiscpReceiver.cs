// Stand-in for an eISCP AV receiver (TCP, default port 60128). It keeps the receiver's state,
// answers "xxxQSTN" queries with it, applies every command it gets and reports the new state
// to all connected clients, as a receiver does: packets are "ISCP" + 16-byte header + data,
// data "!1<cmd>\x1a\r\n" on the way out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIns
{
    public class EiscpReceiver : IDisposable
    {
        private TcpListener listener;
        private readonly List<NetworkStream> clients = new List<NetworkStream>();
        private readonly Dictionary<string, string> state = new Dictionary<string, string>
        {
            { "PWR", "00" }, { "MVL", "20" }, { "AMT", "00" }, { "SLI", "24" },
            { "LMD", "00" }, { "TUN", "08750" }, { "PRS", "01" }
        };

        /// <summary>Every command received, in order (without "!1" and the end characters).</summary>
        public readonly List<string> Received = new List<string>();
        public int Port { get; private set; }

        public void Start(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Thread t = new Thread(acceptLoop);
            t.IsBackground = true;
            t.Start();
        }

        public string State(string code)
        {
            lock (state) return state.ContainsKey(code) ? state[code] : null;
        }

        public int ClientCount
        {
            get { lock (clients) return clients.Count; }
        }

        /// <summary>A change made on the receiver itself (front panel, remote): e.g. "MVL30".</summary>
        public void PanelChange(string message)
        {
            lock (state) state[message.Substring(0, 3)] = message.Substring(3);
            Broadcast(message);
        }

        private void acceptLoop()
        {
            while (true)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                Thread t = new Thread(() => clientLoop(c));
                t.IsBackground = true;
                t.Start();
            }
        }

        private void clientLoop(TcpClient c)
        {
            NetworkStream s = c.GetStream();
            lock (clients) clients.Add(s);
            try
            {
                byte[] header = new byte[16];
                while (true)
                {
                    readExactly(s, header, 16);
                    if (Encoding.ASCII.GetString(header, 0, 4) != "ISCP")
                        break;
                    int headerSize = readInt32(header, 4);
                    int dataSize = readInt32(header, 8);
                    if (headerSize > 16)
                        readExactly(s, new byte[headerSize - 16], headerSize - 16);
                    byte[] data = new byte[dataSize];
                    readExactly(s, data, dataSize);
                    string msg = Encoding.ASCII.GetString(data).TrimEnd('\r', '\n', '\x1a');
                    if (msg.StartsWith("!1"))
                        msg = msg.Substring(2);
                    if (msg.Length >= 3)
                        Execute(msg);
                }
            }
            catch (Exception) { }
            lock (clients) clients.Remove(s);
            c.Close();
        }

        private void Execute(string msg)
        {
            Console.WriteLine("[EiscpReceiver] <- " + msg);
            lock (Received) Received.Add(msg);
            string code = msg.Substring(0, 3);
            string arg = msg.Substring(3);
            string reply;
            lock (state)
            {
                if (arg == "QSTN")
                {
                    reply = code + (state.ContainsKey(code) ? state[code] : "N/A");
                }
                else if (code == "MVL" && (arg.StartsWith("UP") || arg.StartsWith("DOWN")))
                {
                    int v = int.Parse(state["MVL"], NumberStyles.HexNumber) + (arg.StartsWith("UP") ? 1 : -1);
                    v = Math.Max(0, Math.Min(200, v));
                    state["MVL"] = v.ToString("X2");
                    reply = "MVL" + state["MVL"];
                }
                else if (code == "PRM")
                {
                    reply = msg;
                }
                else
                {
                    state[code] = arg;
                    reply = msg;
                }
            }
            Broadcast(reply);
        }

        private void Broadcast(string message)
        {
            Console.WriteLine("[EiscpReceiver] -> " + message);
            byte[] data = Encoding.ASCII.GetBytes("!1" + message + "\x1a\r\n");
            byte[] packet = new byte[16 + data.Length];
            Encoding.ASCII.GetBytes("ISCP").CopyTo(packet, 0);
            writeInt32(packet, 4, 16);
            writeInt32(packet, 8, data.Length);
            packet[12] = 1;
            data.CopyTo(packet, 16);
            lock (clients)
            {
                foreach (NetworkStream s in clients)
                {
                    try { s.Write(packet, 0, packet.Length); } catch (Exception) { }
                }
            }
        }

        private static void readExactly(NetworkStream s, byte[] buffer, int count)
        {
            int offset = 0;
            while (offset < count)
            {
                int n = s.Read(buffer, offset, count - offset);
                if (n <= 0) throw new Exception("closed");
                offset += n;
            }
        }

        private static void writeInt32(byte[] b, int o, int v)
        {
            b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
        }

        private static int readInt32(byte[] b, int o)
        {
            return (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3];
        }

        public void Dispose()
        {
            try { listener.Stop(); } catch (Exception) { }
            lock (clients)
            {
                foreach (NetworkStream s in clients)
                    try { s.Close(); } catch (Exception) { }
            }
        }
    }
}
