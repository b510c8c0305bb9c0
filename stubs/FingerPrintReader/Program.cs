// Fingerprint reader stand-in (stubs/FingerPrintReader): console program. Listens on
// 127.0.0.1:21 (--port N, --address A) and takes typed lines on standard input:
//   touch <index>   place a finger: an enrolled one sends the login frame
//   list            print the enrolled fingers
//   quit            stop
using System;
using System.Net;

namespace FingerPrintReader
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 21;
            IPAddress address = IPAddress.Loopback;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--address") address = IPAddress.Parse(args[i + 1]);
                else { Console.Error.WriteLine("unknown option " + args[i]); return 2; }
            }
            using (Reader reader = new Reader())
            {
                reader.Start(port, address);
                Console.WriteLine("fingerprint reader stand-in listening on " + address + ":" + reader.Port);
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (w.Length == 0) continue;
                    if (w[0] == "quit") break;
                    if (w[0] == "touch" && w.Length > 1)
                        Console.WriteLine(reader.Touch(int.Parse(w[1])) ? "login sent" : "finger not enrolled");
                    else if (w[0] == "list")
                        lock (reader.Fingers)
                            foreach (var f in reader.Fingers)
                                Console.WriteLine(f.Key + (f.Value[0] == 1 ? " admin" : " user") + " relay " + f.Value[1]);
                    else
                        Console.WriteLine("commands: touch <index>, list, quit");
                }
            }
            return 0;
        }
    }
}
