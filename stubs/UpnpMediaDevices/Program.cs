// Console entry of the UPnP media stand-ins: starts one device on 127.0.0.1 (run it inside
// ../shared/netns-run.sh together with the program, SSDP is multicast) and takes typed lines on
// standard input to change it as its own controls would.
using System;

namespace UpnpMediaDevices
{
    public static class Program
    {
        const string Usage =
            "UpnpMediaDevices renderer [name] [port]     stdin: volume <0-100> | mute <0|1> | (empty) print state\n" +
            "UpnpMediaDevices bose [name] [port]         renderer made by \"Bose Corporation\" + key endpoint on 127.0.0.1:8090\n" +
            "UpnpMediaDevices server <folder> [name] [port]   ContentDirectory over the folder";

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine(Usage);
                return 1;
            }
            string Arg(int i, string def) { return args.Length > i ? args[i] : def; }
            switch (args[0])
            {
                case "renderer":
                case "bose":
                    bool bose = args[0] == "bose";
                    using (MediaRenderer r = new MediaRenderer(Arg(1, bose ? "SoundTouch stand-in" : "Renderer stand-in"), bose ? "Bose Corporation" : "UPnP stand-in"))
                    using (BoseKeyEndpoint keys = bose ? new BoseKeyEndpoint(r) : null)
                    {
                        r.Start(int.Parse(Arg(2, "0")));
                        if (keys != null)
                            keys.Start();
                        Console.WriteLine("MediaRenderer " + r.Udn + " on http://127.0.0.1:" + r.Port + "/");
                        string line;
                        while ((line = Console.ReadLine()) != null)
                        {
                            string[] p = line.Trim().Split(' ');
                            if (p[0] == "volume" && p.Length == 2) r.SetVolumeOnDevice(int.Parse(p[1]));
                            else if (p[0] == "mute" && p.Length == 2) r.SetMuteOnDevice(p[1] == "1");
                            else Console.WriteLine(r.Describe());
                        }
                    }
                    return 0;
                case "server":
                    if (args.Length < 2)
                        break;
                    using (MediaServer s = new MediaServer(Arg(2, "Media server stand-in")))
                    {
                        s.AddFolder(args[1]);
                        s.Start(int.Parse(Arg(3, "0")));
                        Console.WriteLine("MediaServer " + s.Udn + " on http://127.0.0.1:" + s.Port + "/");
                        while (Console.ReadLine() != null) { }
                    }
                    return 0;
            }
            Console.WriteLine(Usage);
            return 1;
        }
    }
}
