// Part of the EVE server stand-in (stubs/EveServer). Serves one project file (the JSON of
// EVE.JSONUtils.Root) over the EVE frame protocol: login, command/monitor relation, the parameter
// list and its custom data/settings/readiness, values (stored, answered, echoed to every monitor,
// the writer's own included), the ready-parameters push, project MD5 and download, server info and
// broadcast data (1010025). Values written by clients are printed and kept for tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EveServer
{
    public class Parameter
    {
        public uint id;
        public string type;        // project type ("switch", "slider" ...)
        public string element;     // parameter element name ("ParameterSwitch" ...)
        public EValue valueType;
        public string name = "";
        public string usertitle = "";
        public string customData = "";
        public string userData = "";
        public EveFrame value;
    }

    public class Written
    {
        public uint id;
        public Scope scope;
        public string value;
        public override string ToString() { return id + " [" + scope + "] = " + value; }
    }

    public class Server
    {
        // Login handshake (the same numbers as syvelin.EEdenSystemParameters / syvelin.TcpClient):
        // the first frame on every socket is Write CharString on ID_LOGIN with
        // {"user":..,"password":..,"type":"command"|"monitor"}; the answer on the same socket is
        // Response ULong connection uid, or Response UChar 1 (refused) before the socket is closed.
        public const uint ID_RELATION = 1000001;
        public const uint ID_LOGIN = 1000002;
        /// <summary>Server push: BinaryData uint32[] of the parameter ids that are ready.</summary>
        public const uint ID_PARAMETER_READY_LIST = 1010037;

        public string User = "admin";
        public string Password = "admin";
        public string ServerName = "EVE stand-in";
        public string ServerVersion = "3.2.0";
        public string Serial = "standin0001";
        public string LicenseID = "STANDIN-0000";
        public bool Verbose = true;

        public int Port { get { return listener == null ? 0 : ((IPEndPoint)listener.LocalEndpoint).Port; } }
        public List<Parameter> Parameters = new List<Parameter>();
        public readonly List<Written> Writes = new List<Written>();
        public readonly List<string> BroadcastsReceived = new List<string>();

        private byte[] projectBytes;
        private string projectMd5;
        private Dictionary<uint, Parameter> byId = new Dictionary<uint, Parameter>();
        private TcpListener listener;
        private Thread acceptThread;
        private readonly List<Conn> conns = new List<Conn>();
        private int nextUid = 1;
        private volatile bool running;

        private class Conn
        {
            public TcpClient tcp;
            public NetworkStream stream;
            public uint uid;
            public bool monitor;
            public Conn related;   // command -> its monitor
            public readonly object writeLock = new object();

            public void Send(EveFrame f)
            {
                byte[] b = f.ToBytes();
                lock (writeLock)
                {
                    try { stream.Write(b, 0, b.Length); } catch (Exception) { }
                }
            }
        }

        public Server(string projectPath)
        {
            LoadProject(File.ReadAllBytes(projectPath));
        }

        public Server(byte[] projectJson)
        {
            LoadProject(projectJson);
        }

        private void LoadProject(byte[] bytes)
        {
            projectBytes = bytes;
            using (MD5 md5 = MD5.Create())
                projectMd5 = BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
            JObject root = JObject.Parse(Encoding.UTF8.GetString(bytes));
            JArray comps = root["Components"] as JArray;
            if (comps == null) return;
            foreach (JToken t in comps)
            {
                uint id;
                if (!uint.TryParse((string)t["UId"], out id) || id == 0 || id >= 1000000) continue;
                string type = (string)t["type"] ?? "";
                string element = ElementOf(type);
                if (element == null || byId.ContainsKey(id)) continue;
                Parameter p = new Parameter();
                p.id = id;
                p.type = type;
                p.element = element;
                p.valueType = ValueTypeOf(element);
                p.name = (string)t["name"] ?? "";
                p.usertitle = (string)t["usertitle"] ?? "";
                p.customData = (string)t["customData"] ?? "";
                p.userData = (string)t["ghost/userdata"] ?? "";
                p.value = DefaultValue(p);
                Parameters.Add(p);
                byId[id] = p;
            }
        }

        /// <summary>Parameter element name for a project type; null for types that carry no value.</summary>
        public static string ElementOf(string type)
        {
            switch (type)
            {
                case "switch": case "lock": case "info-color": return "ParameterSwitch";
                case "pulse": return "ParameterSwitchRelease";
                case "slider": return "ParameterSlider";
                case "color": case "rgb-light": return "ParameterColor";
                case "combo": return "ParameterByte";
                case "shutter": return "ParameterShutter";
                case "thermostat": return "ParameterThermo";
                case "timed-thermostat": return "ParameterThermoChronoWeek";
                case "hdscene": return "ParameterHDScene";
                case "scenario": return "ParameterVRScene";
                case "alert": return "ParameterAlert";
                case "tuner": return "ParameterTuner";
                case "group": case "timedthermostat": case "ipcamera": case "wait": case "label": case "": return null;
                default: return "ParameterInfo";
            }
        }

        public static EValue ValueTypeOf(string element)
        {
            switch (element)
            {
                case "ParameterTuner": case "ParameterThermo": case "ParameterSlider": return EValue.Float;
                case "ParameterColor": return EValue.UInt;
                case "ParameterInfo": return EValue.CharString;
                case "ParameterThermoChronoWeek": return EValue.BinaryData;
                default: return EValue.UChar;
            }
        }

        private static EveFrame DefaultValue(Parameter p)
        {
            switch (p.valueType)
            {
                case EValue.Float: return EveFrame.OfFloat(p.id, Scope.Response, 0f);
                case EValue.CharString: return EveFrame.OfString(p.id, Scope.Response, "");
                case EValue.BinaryData: return EveFrame.OfData(p.id, Scope.Response, ChronoWeek(0, new float[0]));
                default: return EveFrame.Small(p.id, Scope.Response, p.valueType, 0);
            }
        }

        /// <summary>Week thermostat value: mode byte + 7 days x 24 hours of float32 set points.</summary>
        private static byte[] ChronoWeek(byte mode, float[] temps)
        {
            byte[] b = new byte[1 + 168 * 4];
            b[0] = mode;
            for (int i = 0; i < 168; i++)
                Buffer.BlockCopy(BitConverter.GetBytes(i < temps.Length ? temps[i] : 20f), 0, b, 1 + i * 4, 4);
            return b;
        }

        public Parameter GetParameter(uint id)
        {
            Parameter p;
            byId.TryGetValue(id, out p);
            return p;
        }

        // ---------------------------------------------------------------- network

        public void Start(int port, IPAddress address = null)
        {
            listener = new TcpListener(address ?? IPAddress.Loopback, port);
            listener.Start();
            running = true;
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "eve-accept" };
            acceptThread.Start();
        }

        public void Stop()
        {
            running = false;
            try { listener.Stop(); } catch (Exception) { }
            if (discovery != null) { try { discovery.Close(); } catch (Exception) { } }
            lock (conns)
            {
                foreach (Conn c in conns)
                    try { c.tcp.Close(); } catch (Exception) { }
                conns.Clear();
            }
        }

        private void AcceptLoop()
        {
            while (running)
            {
                TcpClient tcp;
                try { tcp = listener.AcceptTcpClient(); }
                catch (Exception) { break; }
                tcp.NoDelay = true;
                Thread t = new Thread(() => ConnLoop(tcp)) { IsBackground = true, Name = "eve-conn" };
                t.Start();
            }
        }

        private void ConnLoop(TcpClient tcp)
        {
            Conn c = new Conn { tcp = tcp, stream = tcp.GetStream() };
            try
            {
                if (!Login(c)) return;
                lock (conns) conns.Add(c);
                Log("client " + c.uid + " connected (" + (c.monitor ? "monitor" : "command") + ")");
                while (running)
                {
                    EveFrame f = EveFrame.Read(c.stream);
                    if (f == null) break;
                    Handle(c, f);
                }
            }
            catch (Exception e)
            {
                if (running) Log("client " + c.uid + ": " + e.Message);
            }
            finally
            {
                lock (conns) conns.Remove(c);
                try { tcp.Close(); } catch (Exception) { }
                if (c.uid != 0) Log("client " + c.uid + " disconnected");
            }
        }

        private bool Login(Conn c)
        {
            EveFrame f = EveFrame.Read(c.stream);
            if (f == null) return false;
            bool ok = false;
            if (f.id == ID_LOGIN && f.type == EValue.CharString)
            {
                try
                {
                    JObject j = JObject.Parse(f.AsString());
                    ok = (string)j["user"] == User && (string)j["password"] == Password;
                    c.monitor = (string)j["type"] == "monitor";
                }
                catch (Exception) { ok = false; }
            }
            if (!ok)
            {
                Log("login refused");
                c.Send(EveFrame.Small(ID_LOGIN, Scope.Response, EValue.UChar, 1));
                return false;
            }
            c.uid = (uint)Interlocked.Increment(ref nextUid);
            c.Send(EveFrame.Small(ID_LOGIN, Scope.Response, EValue.ULong, c.uid));
            if (c.monitor)
            {
                // A client opens its command socket first: the newest command socket without a
                // monitor gets this one until a Relation frame says otherwise.
                lock (conns)
                    for (int i = conns.Count - 1; i >= 0; i--)
                        if (!conns[i].monitor && conns[i].related == null) { conns[i].related = c; break; }
            }
            return true;
        }

        /// <summary>Answers go to the monitor related to the command socket (or to the socket itself without one).</summary>
        private static void Answer(Conn c, EveFrame f)
        {
            (c.related ?? c).Send(f);
        }

        private void SendToMonitors(EveFrame f, Conn except)
        {
            List<Conn> list;
            lock (conns) list = new List<Conn>(conns);
            foreach (Conn m in list)
                if (m.monitor && m != except)
                    m.Send(f);
        }

        private void Handle(Conn c, EveFrame f)
        {
            Parameter p;
            if (byId.TryGetValue(f.id, out p))
            {
                if (f.scope == Scope.Read)
                {
                    EveFrame v = Clone(p.value, f.id, Scope.Response);
                    Answer(c, v);
                }
                else
                {
                    Store(p, f);
                }
                return;
            }

            switch (f.id)
            {
                case ID_RELATION:
                    {
                        uint muid = f.AsUInt();
                        lock (conns)
                            foreach (Conn m in conns)
                                if (m.uid == muid && m.monitor) c.related = m;
                    }
                    break;
                case 1010001: // parameters list, one element per frame
                    foreach (Parameter q in Parameters)
                    {
                        string xml = "<" + q.element + " id=\"" + q.id + "\" name=\"" + SecurityElement.Escape(q.name)
                            + "\" usertitle=\"" + SecurityElement.Escape(q.usertitle) + "\"/>";
                        Answer(c, EveFrame.OfString(1010001, Scope.Response, xml));
                    }
                    Answer(c, ReadyList());
                    break;
                case 1010029: // custom data
                case 1010023: // settings (user data)
                    {
                        Parameter q = GetParameter(f.AsUInt());
                        if (q != null)
                        {
                            string text = f.id == 1010029 ? q.customData : q.userData;
                            Answer(c, EveFrame.OfString(f.id, Scope.Response, "<p id=\"" + q.id + "\"><![CDATA[" + text + "]]></p>"));
                        }
                    }
                    break;
                case 1010018: // parameter ready
                    {
                        uint id = f.AsUInt();
                        string ready = GetParameter(id) != null ? "1" : "0";
                        Answer(c, EveFrame.OfString(1010018, Scope.Response, "{\"id\":\"" + id + "\",\"ready\":\"" + ready + "\"}"));
                    }
                    break;
                case 1010007:
                    Answer(c, EveFrame.OfString(1010007, Scope.Response, projectMd5));
                    break;
                case 1010006:
                    SendProject(c, f.AsString());
                    break;
                case 1010021:
                    Answer(c, EveFrame.OfString(1010021, Scope.Response, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)));
                    break;
                case 1010032:
                    Answer(c, EveFrame.OfString(f.id, Scope.Response, LicenseID));
                    break;
                case 1010036:
                    Answer(c, EveFrame.OfString(f.id, Scope.Response, ServerName));
                    break;
                case 1010028:
                    Answer(c, EveFrame.OfString(f.id, Scope.Response, ServerVersion));
                    break;
                case 1010017:
                    Answer(c, EveFrame.OfString(f.id, Scope.Response, Serial));
                    break;
                case 1010009:
                    Answer(c, EveFrame.Small(f.id, Scope.Response, EValue.UChar, 1));
                    break;
                case 1010025: // broadcast data: printed and relayed to the other clients
                case 1010022: // eden message
                    {
                        string text = f.AsString();
                        lock (BroadcastsReceived)
                        {
                            BroadcastsReceived.Add(text);
                            Monitor.PulseAll(BroadcastsReceived);
                        }
                        Print((f.id == 1010025 ? "BROADCAST " : "MESSAGE ") + text);
                        SendToMonitors(EveFrame.OfString(f.id, Scope.Write, text), c.related);
                    }
                    break;
                default:
                    Log("unhandled frame " + f.id + " [" + f.scope + "][" + f.type + "]");
                    break;
            }
        }

        private EveFrame ReadyList()
        {
            byte[] ids = new byte[Parameters.Count * 4];
            for (int i = 0; i < Parameters.Count; i++)
                Buffer.BlockCopy(BitConverter.GetBytes(Parameters[i].id), 0, ids, i * 4, 4);
            return EveFrame.OfData(ID_PARAMETER_READY_LIST, Scope.Write, ids);
        }

        private void SendProject(Conn c, string clientMd5)
        {
            if (string.Equals(clientMd5, projectMd5, StringComparison.OrdinalIgnoreCase))
            {
                Answer(c, EveFrame.Small(1010006, Scope.Response, EValue.UChar, 1));
                return;
            }
            Answer(c, EveFrame.Small(1010006, Scope.Response, EValue.ULong, (uint)projectBytes.Length));
            const int chunk = 16384;
            for (int off = 0; off < projectBytes.Length; off += chunk)
            {
                byte[] b = new byte[Math.Min(chunk, projectBytes.Length - off)];
                Buffer.BlockCopy(projectBytes, off, b, 0, b.Length);
                Answer(c, EveFrame.OfData(1010006, Scope.Response, b));
            }
            Answer(c, EveFrame.Small(1010006, Scope.Response, EValue.UChar, 0));
        }

        private static EveFrame Clone(EveFrame v, uint id, Scope scope)
        {
            EveFrame f = new EveFrame { id = id, scope = scope, type = v.type, data = (byte[])v.data.Clone() };
            return f;
        }

        /// <summary>A value written by a client: stored, printed, echoed to every monitor (the writer's too).</summary>
        private void Store(Parameter p, EveFrame f)
        {
            p.value = Clone(f, p.id, Scope.Response);
            Written w = new Written { id = p.id, scope = f.scope, value = f.ValueText() };
            lock (Writes)
            {
                Writes.Add(w);
                Monitor.PulseAll(Writes);
            }
            Print("WRITE " + p.id + " " + p.name + " [" + f.scope + "] = " + w.value);
            SendToMonitors(Clone(f, p.id, f.scope == Scope.WriteVisual ? Scope.Physical : Scope.Write), null);
        }

        // ---------------------------------------------------------------- discovery

        private UdpClient discovery;

        /// <summary>
        /// Answers the client SDK's search (EveSearch): the question "eve-wa-doko-desu-ka" sent to
        /// 226.0.0.1:17000 gets "eve|EVE|&lt;license&gt;|&lt;name&gt;" back on the same group and port.
        /// </summary>
        public void StartDiscovery(int port = 17000)
        {
            IPAddress group = IPAddress.Parse("226.0.0.1");
            discovery = new UdpClient();
            discovery.ExclusiveAddressUse = false;
            discovery.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            discovery.Client.Bind(new IPEndPoint(IPAddress.Any, port));
            discovery.JoinMulticastGroup(group);
            discovery.MulticastLoopback = true;
            UdpClient u = discovery;
            Thread t = new Thread(() =>
            {
                byte[] answer = Encoding.UTF8.GetBytes("eve|EVE|" + LicenseID + "|" + ServerName);
                while (running)
                {
                    try
                    {
                        IPEndPoint from = null;
                        byte[] q = u.Receive(ref from);
                        if (Encoding.UTF8.GetString(q) == "eve-wa-doko-desu-ka")
                            u.Send(answer, answer.Length, new IPEndPoint(group, port));
                    }
                    catch (Exception) { break; }
                }
            }) { IsBackground = true, Name = "eve-discovery" };
            t.Start();
        }

        // ---------------------------------------------------------------- console / test side

        /// <summary>Sets a value as a user (Write) or a field device (Physical) would, and sends it to every monitor.</summary>
        public bool Set(uint id, string text, bool physical = false)
        {
            Parameter p = GetParameter(id);
            if (p == null) return false;
            EveFrame f = Parse(p, text, physical ? Scope.Physical : Scope.Write);
            p.value = Clone(f, id, Scope.Response);
            SendToMonitors(f, null);
            return true;
        }

        public void Broadcast(string text)
        {
            SendToMonitors(EveFrame.OfString(1010025, Scope.Write, text), null);
        }

        public void Reload()
        {
            SendToMonitors(EveFrame.Small(1010003, Scope.Write, EValue.UChar, 0), null);
        }

        public string GetValue(uint id)
        {
            Parameter p = GetParameter(id);
            return p == null ? null : p.value.ValueText();
        }

        /// <summary>Waits for a value written by a client to the parameter; null on timeout.</summary>
        public Written WaitWrite(uint id, Func<string, bool> match, int msTimeout)
        {
            DateTime end = DateTime.Now.AddMilliseconds(msTimeout);
            lock (Writes)
            {
                while (true)
                {
                    foreach (Written w in Writes)
                        if (w.id == id && (match == null || match(w.value))) return w;
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (left <= 0) return null;
                    Monitor.Wait(Writes, left);
                }
            }
        }

        /// <summary>Waits for broadcast data from a client containing the text; null on timeout.</summary>
        public string WaitBroadcast(string contains, int msTimeout)
        {
            DateTime end = DateTime.Now.AddMilliseconds(msTimeout);
            lock (BroadcastsReceived)
            {
                while (true)
                {
                    foreach (string b in BroadcastsReceived)
                        if (b.Contains(contains)) return b;
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (left <= 0) return null;
                    Monitor.Wait(BroadcastsReceived, left);
                }
            }
        }

        private static EveFrame Parse(Parameter p, string text, Scope scope)
        {
            text = text.Trim();
            switch (p.valueType)
            {
                case EValue.Float:
                    return EveFrame.OfFloat(p.id, scope, float.Parse(text, CultureInfo.InvariantCulture));
                case EValue.UInt:
                    uint rgb = text.StartsWith("#") ? uint.Parse(text.Substring(1), NumberStyles.HexNumber) : uint.Parse(text);
                    return EveFrame.Small(p.id, scope, EValue.UInt, rgb);
                case EValue.CharString:
                    return EveFrame.OfString(p.id, scope, text);
                case EValue.BinaryData:
                    {
                        string[] parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        float[] temps = new float[Math.Max(0, parts.Length - 1)];
                        for (int i = 1; i < parts.Length; i++) temps[i - 1] = float.Parse(parts[i], CultureInfo.InvariantCulture);
                        return EveFrame.OfData(p.id, scope, ChronoWeek(byte.Parse(parts[0]), temps));
                    }
                default:
                    string t = text.ToLowerInvariant();
                    uint b = t == "true" || t == "on" ? 1u : (t == "false" || t == "off" ? 0u : byte.Parse(text));
                    return EveFrame.Small(p.id, scope, EValue.UChar, b);
            }
        }

        private void Log(string s)
        {
            if (Verbose) Console.WriteLine("[eve] " + s);
        }

        private static void Print(string s)
        {
            Console.WriteLine(s);
            Console.Out.Flush();
        }
    }
}
