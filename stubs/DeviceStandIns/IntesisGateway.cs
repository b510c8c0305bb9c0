// Stand-in for an Intesis WMP air-conditioning gateway (TCP, default port 3310). Lines end with
// CR LF. "ID" answers "ID:<model>,<mac>,<ip>,<protocol>,<version>,<rssi>,<error>"; "GET,1:<fn>"
// answers "CHN,1:<fn>,<value>"; "SET,1:<fn>,<value>" checks the value, answers "ACK" and reports
// the change as "CHN,1:<fn>,<value>" (or "ERR" for a bad function/value). A change made on the
// unit itself is pushed to every client as a CHN line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIns
{
    public class IntesisGateway : IDisposable
    {
        private TcpListener listener;
        private readonly List<StreamWriter> clients = new List<StreamWriter>();
        private readonly Dictionary<string, string> state = new Dictionary<string, string>
        {
            { "ONOFF", "OFF" }, { "MODE", "AUTO" }, { "SETPTEMP", "210" }, { "FANSP", "AUTO" },
            { "VANEUD", "AUTO" }, { "VANELR", "AUTO" }, { "AMBTEMP", "235" }
        };
        private static readonly string[] vanes = { "AUTO", "1", "2", "3", "4", "5", "6", "7", "8", "9", "SWING" };

        public string Model = "IS-IR-WMP-1";
        public string Mac = "001DC9A183E1";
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

        public string State(string function)
        {
            lock (state) return state[function];
        }

        /// <summary>A change made on the unit itself (remote control, sensor).</summary>
        public void UnitChange(string function, string value)
        {
            lock (state) state[function] = value;
            Broadcast("CHN,1:" + function + "," + value);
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
            StreamReader reader = new StreamReader(s, Encoding.ASCII);
            StreamWriter writer = new StreamWriter(s, Encoding.ASCII);
            writer.NewLine = "\r\n";
            writer.AutoFlush = true;
            lock (clients) clients.Add(writer);
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0) continue;
                    Console.WriteLine("[IntesisGateway] <- " + line);
                    lock (Received) Received.Add(line);
                    string answer = Execute(line, out string change);
                    lock (clients) writer.Write(answer + "\r\n" + (change != null ? change + "\r\n" : ""));
                }
            }
            catch (Exception) { }
            lock (clients) clients.Remove(writer);
            c.Close();
        }

        private string Execute(string line, out string change)
        {
            change = null;
            if (line == "ID")
                return "ID:" + Model + "," + Mac + "," + ((IPEndPoint)listener.LocalEndpoint).Address + ",ASCII,v1.3.3,-51,0";
            if (line.StartsWith("GET,1:"))
            {
                string fn = line.Substring(6);
                lock (state)
                    return state.ContainsKey(fn) ? "CHN,1:" + fn + "," + state[fn] : "ERR";
            }
            if (line.StartsWith("SET,1:"))
            {
                string[] p = line.Substring(6).Split(',');
                if (p.Length != 2 || !Valid(p[0], p[1]))
                    return "ERR";
                lock (state) state[p[0]] = p[1];
                change = "CHN,1:" + p[0] + "," + p[1];
                return "ACK";
            }
            return "ERR";
        }

        private static bool Valid(string fn, string value)
        {
            switch (fn)
            {
                case "ONOFF": return value == "ON" || value == "OFF";
                case "MODE": return Array.IndexOf(new[] { "AUTO", "HEAT", "DRY", "FAN", "COOL" }, value) >= 0;
                case "SETPTEMP": return int.TryParse(value, out int t) && t >= 100 && t <= 350;
                case "FANSP": return value != "SWING" && Array.IndexOf(vanes, value) >= 0;
                case "VANEUD":
                case "VANELR": return Array.IndexOf(vanes, value) >= 0;
            }
            return false;
        }

        private void Broadcast(string line)
        {
            lock (clients)
                foreach (StreamWriter w in clients)
                    try { w.Write(line + "\r\n"); } catch (Exception) { }
        }

        public void Dispose()
        {
            try { listener.Stop(); } catch (Exception) { }
            lock (clients)
                foreach (StreamWriter w in clients)
                    try { w.BaseStream.Close(); } catch (Exception) { }
        }
    }
}
