// Stand-in piece: one small MQTT 3.1.1 client connection over a TcpClient, shared as a linked
// source file by the stand-ins stubs/M2Mqtt and stubs/MQTTnet (internal in each of them).
// CONNECT with credentials, PUBLISH QoS 0-2 with retain (acknowledgements are handled on the
// receive thread), SUBSCRIBE, keep-alive with PINGREQ, DISCONNECT. No TLS, no MQTT 5.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MqttWire
{
    internal class MqttConnection
    {
        public delegate void MessageHandler(string topic, byte[] payload, byte qos, bool retain);

        /// <summary>An incoming PUBLISH (raised on the receive thread).</summary>
        public event MessageHandler MessageReceived;
        /// <summary>The connection dropped (not raised after Disconnect).</summary>
        public event Action<Exception> Closed;

        TcpClient tcp;
        Stream stream;
        readonly object writeLock = new object();
        ManualResetEvent stopPing;
        int keepAliveSeconds;
        DateTime lastSent, lastReceived;
        volatile bool connected;
        int packetId;
        readonly HashSet<int> incomingQos2 = new HashSet<int>();

        public bool IsConnected { get { return connected; } }

        /// <summary>Opens the socket and sends CONNECT; returns the CONNACK return code (0 = accepted).
        /// Throws when the broker can't be reached or doesn't answer.</summary>
        public byte Connect(string host, int port, string clientId, string username, string password, bool cleanSession, int keepAlive)
        {
            Close(null, false);
            TcpClient client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(host, port).Wait(10000))
                    throw new SocketException((int)SocketError.TimedOut);
            }
            catch (AggregateException ae)
            {
                client.Close();
                throw ae.InnerException;
            }
            catch
            {
                client.Close();
                throw;
            }
            client.NoDelay = true;
            Stream s = client.GetStream();

            bool hasUser = !string.IsNullOrEmpty(username);
            byte flags = (byte)((cleanSession ? 0x02 : 0) | (hasUser ? 0x80 : 0) | (hasUser && password != null ? 0x40 : 0));
            MemoryStream body = new MemoryStream();
            WriteString(body, "MQTT");
            body.WriteByte(4);
            body.WriteByte(flags);
            body.WriteByte((byte)(keepAlive >> 8));
            body.WriteByte((byte)keepAlive);
            WriteString(body, clientId ?? "");
            if (hasUser)
            {
                WriteString(body, username);
                if (password != null)
                    WriteString(body, password);
            }
            byte code;
            try
            {
                client.ReceiveTimeout = 10000;
                WritePacket(s, 0x10, body.ToArray());
                byte header;
                byte[] ack = ReadPacket(s, out header);
                if (header >> 4 != 2 || ack.Length < 2)
                    throw new IOException("MQTT: no CONNACK from the broker");
                code = ack[1];
                client.ReceiveTimeout = 0;
            }
            catch
            {
                client.Close();
                throw;
            }
            if (code != 0)
            {
                client.Close();
                return code;
            }

            tcp = client;
            stream = s;
            keepAliveSeconds = keepAlive;
            lastSent = lastReceived = DateTime.UtcNow;
            lock (incomingQos2) incomingQos2.Clear();
            connected = true;
            Thread reader = new Thread(() => ReadLoop(client, s)) { IsBackground = true, Name = "MQTT receive" };
            reader.Start();
            if (keepAlive > 0)
            {
                stopPing = new ManualResetEvent(false);
                ManualResetEvent stop = stopPing;
                Thread pinger = new Thread(() => PingLoop(client, stop)) { IsBackground = true, Name = "MQTT keep-alive" };
                pinger.Start();
            }
            return 0;
        }

        /// <summary>Sends a PUBLISH; returns its packet id (0 for QoS 0).</summary>
        public ushort Publish(string topic, byte[] payload, byte qos, bool retain)
        {
            MemoryStream body = new MemoryStream();
            WriteString(body, topic);
            ushort id = 0;
            if (qos > 0)
            {
                id = NextId();
                body.WriteByte((byte)(id >> 8));
                body.WriteByte((byte)id);
            }
            if (payload != null)
                body.Write(payload, 0, payload.Length);
            Send((byte)(0x30 | (qos << 1) | (retain ? 1 : 0)), body.ToArray());
            return id;
        }

        /// <summary>Sends one SUBSCRIBE for the topic filters with their QoS; returns its packet id.</summary>
        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            MemoryStream body = new MemoryStream();
            ushort id = NextId();
            body.WriteByte((byte)(id >> 8));
            body.WriteByte((byte)id);
            for (int i = 0; i < topics.Length; i++)
            {
                WriteString(body, topics[i]);
                body.WriteByte(qosLevels[i]);
            }
            Send(0x82, body.ToArray());
            return id;
        }

        /// <summary>Sends DISCONNECT and closes the socket.</summary>
        public void Disconnect()
        {
            if (connected)
            {
                try { Send(0xE0, new byte[0]); } catch { }
            }
            Close(null, false);
        }

        ushort NextId()
        {
            int id = Interlocked.Increment(ref packetId) & 0xFFFF;
            if (id == 0)
                id = Interlocked.Increment(ref packetId) & 0xFFFF;
            return (ushort)id;
        }

        void Send(byte header, byte[] body)
        {
            Stream s = stream;
            if (!connected || s == null)
                throw new IOException("MQTT: not connected");
            try
            {
                lock (writeLock)
                {
                    WritePacket(s, header, body);
                    lastSent = DateTime.UtcNow;
                }
            }
            catch (Exception e)
            {
                Close(e, true);
                throw;
            }
        }

        void ReadLoop(TcpClient client, Stream s)
        {
            try
            {
                while (true)
                {
                    byte header;
                    byte[] body = ReadPacket(s, out header);
                    lastReceived = DateTime.UtcNow;
                    switch (header >> 4)
                    {
                        case 3: // PUBLISH
                            {
                                byte qos = (byte)((header >> 1) & 3);
                                int len = (body[0] << 8) | body[1];
                                string topic = Encoding.UTF8.GetString(body, 2, len);
                                int pos = 2 + len;
                                int id = 0;
                                if (qos > 0)
                                {
                                    id = (body[pos] << 8) | body[pos + 1];
                                    pos += 2;
                                }
                                byte[] payload = new byte[body.Length - pos];
                                Buffer.BlockCopy(body, pos, payload, 0, payload.Length);
                                bool deliver = true;
                                if (qos == 1)
                                    Send(0x40, IdBytes(id));
                                else if (qos == 2)
                                {
                                    lock (incomingQos2) deliver = incomingQos2.Add(id);
                                    Send(0x50, IdBytes(id));
                                }
                                if (deliver && MessageReceived != null)
                                {
                                    try { MessageReceived(topic, payload, qos, (header & 1) != 0); }
                                    catch (Exception e) { Console.WriteLine("MQTT message handler: " + e.Message); }
                                }
                                break;
                            }
                        case 5: // PUBREC -> PUBREL
                            Send(0x62, IdBytes((body[0] << 8) | body[1]));
                            break;
                        case 6: // PUBREL -> PUBCOMP
                            {
                                int id = (body[0] << 8) | body[1];
                                lock (incomingQos2) incomingQos2.Remove(id);
                                Send(0x70, IdBytes(id));
                                break;
                            }
                        default: // PUBACK, PUBCOMP, SUBACK, PINGRESP
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                if (tcp == client)
                    Close(e, true);
            }
        }

        void PingLoop(TcpClient client, ManualResetEvent stop)
        {
            while (!stop.WaitOne(500))
            {
                if (tcp != client || !connected)
                    return;
                DateTime now = DateTime.UtcNow;
                if ((now - lastReceived).TotalSeconds > keepAliveSeconds * 1.5 + 1)
                {
                    Close(new TimeoutException("MQTT: no answer from the broker within the keep-alive period"), true);
                    return;
                }
                if ((now - lastSent).TotalSeconds >= keepAliveSeconds)
                {
                    try { Send(0xC0, new byte[0]); } catch { return; }
                }
            }
        }

        void Close(Exception reason, bool notify)
        {
            TcpClient client;
            lock (writeLock)
            {
                client = tcp;
                tcp = null;
                stream = null;
                if (stopPing != null)
                {
                    stopPing.Set();
                    stopPing = null;
                }
            }
            bool wasConnected = connected;
            connected = false;
            if (client != null)
                client.Close();
            if (notify && wasConnected && client != null && Closed != null)
                Closed(reason);
        }

        static byte[] IdBytes(int id)
        {
            return new byte[] { (byte)(id >> 8), (byte)id };
        }

        static void WriteString(Stream s, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            s.WriteByte((byte)(b.Length >> 8));
            s.WriteByte((byte)b.Length);
            s.Write(b, 0, b.Length);
        }

        static void WritePacket(Stream s, byte header, byte[] body)
        {
            MemoryStream packet = new MemoryStream(body.Length + 5);
            packet.WriteByte(header);
            int len = body.Length;
            do
            {
                byte digit = (byte)(len % 128);
                len /= 128;
                if (len > 0)
                    digit |= 0x80;
                packet.WriteByte(digit);
            } while (len > 0);
            packet.Write(body, 0, body.Length);
            byte[] bytes = packet.ToArray();
            s.Write(bytes, 0, bytes.Length);
            s.Flush();
        }

        static byte[] ReadPacket(Stream s, out byte header)
        {
            header = ReadByte(s);
            int len = 0, multiplier = 1;
            byte digit;
            do
            {
                digit = ReadByte(s);
                len += (digit & 0x7F) * multiplier;
                multiplier *= 128;
            } while ((digit & 0x80) != 0);
            byte[] body = new byte[len];
            int read = 0;
            while (read < len)
            {
                int n = s.Read(body, read, len - read);
                if (n <= 0)
                    throw new IOException("MQTT: connection closed by the broker");
                read += n;
            }
            return body;
        }

        static byte ReadByte(Stream s)
        {
            int b = s.ReadByte();
            if (b < 0)
                throw new IOException("MQTT: connection closed by the broker");
            return (byte)b;
        }
    }
}
