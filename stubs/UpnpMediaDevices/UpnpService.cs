// Helpers to declare a UPnP service on the device side of Mono.Upnp: actions with their
// arguments, the state table their arguments refer to, and an evented LastChange variable.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mono.Upnp;
using Mono.Upnp.Control;

namespace UpnpMediaDevices
{
    /// <summary>Raises the evented LastChange variable of one service.</summary>
    public class LastChangeEventer : StateVariableEventer
    {
        public void Send(string value)
        {
            OnStateVariableUpdated(value);
        }
    }

    public class UpnpServiceBuilder
    {
        readonly List<ServiceAction> actions = new List<ServiceAction>();
        readonly Dictionary<string, StateVariable> variables = new Dictionary<string, StateVariable>();
        public readonly LastChangeEventer LastChange = new LastChangeEventer();

        public UpnpServiceBuilder(bool evented)
        {
            if (evented)
                variables["LastChange"] = new StateVariable("LastChange", "string", new StateVariableOptions { Eventer = LastChange });
        }

        /// <summary>
        /// Declares an action. Each argument is "in:Name:StateVariable" or "out:Name:StateVariable";
        /// state variables not declared yet are added as strings.
        /// </summary>
        public void Action(string name, Func<IDictionary<string, string>, IDictionary<string, string>> run, params string[] arguments)
        {
            List<Argument> args = new List<Argument>();
            foreach (string a in arguments)
            {
                string[] p = a.Split(':');
                if (!variables.ContainsKey(p[2]))
                    variables[p[2]] = new StateVariable(p[2], "string");
                args.Add(new Argument(p[1], p[2], p[0] == "in" ? ArgumentDirection.In : ArgumentDirection.Out));
            }
            actions.Add(new ServiceAction(name, args, delegate (IDictionary<string, string> input) { return run(input); }));
        }

        public Service Build(string type, string id)
        {
            return new Service(new ServiceType("schemas-upnp-org", type, new Version(1, 0)), id,
                new ServiceController(actions, variables.Values));
        }

        /// <summary>
        /// Mono.Ssdp answers an M-SEARCH up to MX seconds after it arrives and crashes the process
        /// if its device was stopped in between (the send ends on a closed socket). The watcher
        /// sees the same searches on 239.255.255.250:1900, so Stop can wait until none is pending.
        /// </summary>
        public class SearchWatcher : IDisposable
        {
            UdpClient udp;
            DateTime quietAt = DateTime.MinValue;
            readonly object sync = new object();

            public SearchWatcher()
            {
                // Mono.Upnp's servers and clients block pool threads; when the pool is short, the
                // completion of an SSDP send runs late, after its socket was closed, which also
                // ends the process. Devices in the same process as the program need a larger pool.
                int workers, ports;
                ThreadPool.GetMinThreads(out workers, out ports);
                if (workers < 64)
                    ThreadPool.SetMinThreads(64, Math.Max(ports, 64));

                udp = new UdpClient();
                udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udp.Client.Bind(new IPEndPoint(IPAddress.Any, 1900));
                udp.JoinMulticastGroup(IPAddress.Parse("239.255.255.250"));
                new System.Threading.Thread(Receive) { IsBackground = true }.Start();
            }

            void Receive()
            {
                IPEndPoint from = null;
                while (true)
                {
                    byte[] b;
                    try
                    {
                        b = udp.Receive(ref from);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    string text = System.Text.Encoding.ASCII.GetString(b);
                    if (!text.StartsWith("M-SEARCH", StringComparison.OrdinalIgnoreCase))
                        continue;
                    int mx = 3;
                    foreach (string line in text.Split('\n'))
                        if (line.Trim().StartsWith("MX:", StringComparison.OrdinalIgnoreCase))
                            int.TryParse(line.Trim().Substring(3).Trim(), out mx);
                    lock (sync)
                    {
                        DateTime at = DateTime.Now.AddSeconds(Math.Min(mx, 120) + 0.5);
                        if (at > quietAt) quietAt = at;
                    }
                }
            }

            /// <summary>Waits until every search seen so far has had its answer sent.</summary>
            public void WaitQuiet()
            {
                while (true)
                {
                    TimeSpan wait;
                    lock (sync) wait = quietAt - DateTime.Now;
                    if (wait <= TimeSpan.Zero)
                        return;
                    System.Threading.Thread.Sleep(wait);
                }
            }

            public void Dispose()
            {
                udp.Close();
            }
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static string Get(IDictionary<string, string> args, string name)
        {
            string v;
            return args.TryGetValue(name, out v) && v != null ? v : "";
        }
    }
}
