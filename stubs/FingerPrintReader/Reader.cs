// Stand-in for the fingerprint reader (stubs/FingerPrintReader). It listens on TCP (port 21 by
// default) and speaks the frames the program's xsFingerPrint sends and reads:
//   command  30, mode, state, type, opcode, n, data[n], checksum, 23
//            opcode 101 enrol (data: admin flag, index low, index high, relay),
//            102 delete (index low, index high), 103 delete all
//   reply    30, mode, state, type, 104, 4, status, opcode, index part, index part, checksum, 23
//   login    30, mode, state, type, 105, 2, index part, index part, checksum, 23
// (the program adds the two index parts). It keeps the enrolled fingers; a finger placed on the
// reader (Touch) that is enrolled sends the login frame to every connected client.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FingerPrintReader
{
    public class Reader : IDisposable
    {
        public const byte OK = 0, FAIL = 1, ERR_FINGER_INDEX = 4, DATABASE_EMPTY = 7;

        /// <summary>Enrolled fingers: index -> (admin, relay).</summary>
        public readonly Dictionary<int, int[]> Fingers = new Dictionary<int, int[]>();
        /// <summary>Every command frame received (whole frame).</summary>
        public readonly List<byte[]> Received = new List<byte[]>();

        private TcpListener listener;
        private readonly List<NetworkStream> clients = new List<NetworkStream>();
        private volatile bool running;

        public int Port { get { return listener == null ? 0 : ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start(int port = 21, IPAddress address = null)
        {
            listener = new TcpListener(address ?? IPAddress.Loopback, port);
            listener.Start();
            running = true;
            new Thread(AcceptLoop) { IsBackground = true, Name = "fp-accept" }.Start();
        }

        /// <summary>True once a client (the program) is connected.</summary>
        public bool WaitClient(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                lock (clients) if (clients.Count > 0) return true;
                Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>A finger placed on the reader: an enrolled one logs in.</summary>
        public bool Touch(int index)
        {
            lock (Fingers) if (!Fingers.ContainsKey(index)) return false;
            int low = Math.Min(index, 255);
            Broadcast(Frame(105, new byte[] { (byte)low, (byte)(index - low) }));
            return true;
        }

        private void AcceptLoop()
        {
            while (running)
            {
                TcpClient tcp;
                try { tcp = listener.AcceptTcpClient(); }
                catch (Exception) { break; }
                NetworkStream s = tcp.GetStream();
                lock (clients) clients.Add(s);
                new Thread(() => ClientLoop(tcp, s)) { IsBackground = true, Name = "fp-client" }.Start();
            }
        }

        private void ClientLoop(TcpClient tcp, NetworkStream s)
        {
            try
            {
                while (running)
                {
                    int b = s.ReadByte();
                    if (b < 0) break;
                    if (b != 30) continue;
                    byte[] head = ReadExactly(s, 5);
                    if (head == null) break;
                    byte[] rest = ReadExactly(s, head[4] + 2);
                    if (rest == null) break;
                    byte[] frame = new byte[6 + rest.Length];
                    frame[0] = 30;
                    Buffer.BlockCopy(head, 0, frame, 1, 5);
                    Buffer.BlockCopy(rest, 0, frame, 6, rest.Length);
                    lock (Received) Received.Add(frame);
                    Console.WriteLine("FRAME " + BitConverter.ToString(frame));
                    byte[] reply = Execute(head[3], rest, head[4]);
                    if (reply != null) Send(s, reply);
                }
            }
            catch (Exception) { }
            finally
            {
                lock (clients) clients.Remove(s);
                try { tcp.Close(); } catch (Exception) { }
            }
        }

        private byte[] Execute(byte opcode, byte[] data, int n)
        {
            byte status = OK;
            int index = 0;
            lock (Fingers)
            {
                switch (opcode)
                {
                    case 101:
                        if (n < 4) { status = FAIL; break; }
                        index = data[1] | (data[2] << 8);
                        if (index < 1 || index > 400) status = ERR_FINGER_INDEX;
                        else Fingers[index] = new int[] { data[0], data[3] };
                        break;
                    case 102:
                        if (n < 2) { status = FAIL; break; }
                        index = data[0] | (data[1] << 8);
                        if (!Fingers.Remove(index)) status = ERR_FINGER_INDEX;
                        break;
                    case 103:
                        if (Fingers.Count == 0) status = DATABASE_EMPTY;
                        Fingers.Clear();
                        break;
                    default:
                        return null;
                }
            }
            int low = Math.Min(index, 255);
            return Frame(104, new byte[] { status, opcode, (byte)low, (byte)(index - low) });
        }

        private static byte[] Frame(byte opermode, byte[] data)
        {
            byte[] f = new byte[8 + data.Length];
            f[0] = 30; f[1] = 1; f[2] = 0; f[3] = 1; f[4] = opermode; f[5] = (byte)data.Length;
            Buffer.BlockCopy(data, 0, f, 6, data.Length);
            byte sum = 5;
            for (int i = 1; i < 6 + data.Length; i++) sum = (byte)(sum + f[i]);
            f[6 + data.Length] = sum;
            f[7 + data.Length] = 23;
            return f;
        }

        private void Broadcast(byte[] f)
        {
            List<NetworkStream> list;
            lock (clients) list = new List<NetworkStream>(clients);
            foreach (NetworkStream s in list) Send(s, f);
        }

        private static void Send(NetworkStream s, byte[] f)
        {
            try { lock (s) s.Write(f, 0, f.Length); } catch (Exception) { }
        }

        private static byte[] ReadExactly(NetworkStream s, int n)
        {
            byte[] b = new byte[n];
            int off = 0;
            while (off < n)
            {
                int r = s.Read(b, off, n - off);
                if (r <= 0) return null;
                off += r;
            }
            return b;
        }

        public void Dispose()
        {
            running = false;
            try { listener.Stop(); } catch (Exception) { }
            lock (clients)
            {
                foreach (NetworkStream s in clients) try { s.Close(); } catch (Exception) { }
                clients.Clear();
            }
        }
    }
}
