// EVE server stand-in (stubs/EveServer): console program. Serves a project file over the EVE
// protocol on a loopback port and takes typed lines on standard input:
//   set <id> <value>      set a parameter as a user would (Write) and send it to every monitor
//   phys <id> <value>     the same as a field change (Physical)
//   broadcast <text>      send broadcast data (1010025), e.g. "1|eve|getinfo|id=EVE Base"
//   reload                push a system reload (1010003)
//   list                  print the parameters and their values
//   quit                  stop
// It also answers the client SDK's search (EveSearch, UDP 226.0.0.1:17000).
// Every value a client writes is printed as "WRITE <id> <name> [<scope>] = <value>", broadcast
// data a client sends as "BROADCAST <text>".
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;

namespace EveServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string exeDir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            string project = Path.Combine(exeDir, "project.json");
            int port = 18000;
            string user = "admin", password = "admin";
            IPAddress address = IPAddress.Loopback;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--project": project = args[i + 1]; break;
                    case "--user": user = args[i + 1]; break;
                    case "--password": password = args[i + 1]; break;
                    case "--address": address = IPAddress.Parse(args[i + 1]); break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }

            Server server = new Server(project) { User = user, Password = password };
            server.Start(port, address);
            try { server.StartDiscovery(); }
            catch (Exception e) { Console.WriteLine("search answers off (UDP 17000): " + e.Message); }
            Console.WriteLine("EVE stand-in listening on " + address + ":" + server.Port + " user=" + user + " password=" + password
                + " project=" + project + " (" + server.Parameters.Count + " parameters)");
            Console.Out.Flush();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                string[] w = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    switch (w[0])
                    {
                        case "set":
                        case "phys":
                            if (w.Length < 3 || !server.Set(uint.Parse(w[1]), w[2], w[0] == "phys"))
                                Console.WriteLine("usage: " + w[0] + " <id> <value> (unknown id?)");
                            break;
                        case "broadcast":
                            server.Broadcast(line.Substring("broadcast".Length).Trim());
                            break;
                        case "reload":
                            server.Reload();
                            break;
                        case "list":
                            foreach (Parameter p in server.Parameters)
                                Console.WriteLine(p.id + " " + p.element + " " + p.name + " = " + p.value.ValueText());
                            break;
                        case "quit":
                        case "exit":
                            server.Stop();
                            return 0;
                        default:
                            Console.WriteLine("commands: set <id> <value> | phys <id> <value> | broadcast <text> | reload | list | quit");
                            break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            // Standard input closed (started in the background): keep serving.
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
