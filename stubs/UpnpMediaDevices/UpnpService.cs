// Helpers to declare a UPnP service on the device side of Mono.Upnp: actions with their
// arguments, the state table their arguments refer to, and an evented LastChange variable.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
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
