// Console entry of the device stand-ins: starts one device on 127.0.0.1 and takes typed lines on
// standard input to change it as its own controls would.
using System;
using System.Net.Sockets;
using System.Text;

namespace DeviceStandIns
{
    public static class Program
    {
        const string Usage =
            "DeviceStandIns eiscp [port=60128]            stdin: a status change, e.g. MVL30\n" +
            "DeviceStandIns hdmimatrix [port=8080]        stdin: (any line) print the state\n" +
            "DeviceStandIns intesis [port=3310]           stdin: <function> <value>, e.g. AMBTEMP 245\n" +
            "DeviceStandIns ipcamera [port=8081] [user=admin] [password=admin] [path=/snapshot.jpg]\n" +
            "DeviceStandIns textvalue [port=8082] [path=/value.txt]   stdin: the value to publish\n" +
            "DeviceStandIns onvif [port=8083] [user=admin] [password=admin]   (discovery on UDP 3702)\n" +
            "DeviceStandIns keypad <code> [port=30000]    sends {\"code\":\"<code>\"} once";

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine(Usage);
                return 1;
            }
            string Arg(int i, string def) { return args.Length > i ? args[i] : def; }
            int port;
            switch (args[0])
            {
                case "eiscp":
                    EiscpReceiver r = new EiscpReceiver();
                    r.Start(int.Parse(Arg(1, "60128")));
                    Console.WriteLine("eISCP receiver on 127.0.0.1:" + r.Port);
                    Lines(l => r.PanelChange(l.Trim().ToUpper()));
                    return 0;
                case "hdmimatrix":
                    HdmiMatrix m = new HdmiMatrix();
                    m.Start(int.Parse(Arg(1, "8080")));
                    Console.WriteLine("HDMI matrix on http://127.0.0.1:" + m.Port + "/tlwdemo.cgi");
                    Lines(l => Console.WriteLine(m.Describe()));
                    return 0;
                case "intesis":
                    IntesisGateway g = new IntesisGateway();
                    g.Start(int.Parse(Arg(1, "3310")));
                    Console.WriteLine("Intesis WMP gateway on 127.0.0.1:" + g.Port);
                    Lines(l => { string[] p = l.Trim().Split(' '); if (p.Length == 2) g.UnitChange(p[0].ToUpper(), p[1].ToUpper()); });
                    return 0;
                case "ipcamera":
                    IpCamera c = new IpCamera { User = Arg(2, "admin"), Password = Arg(3, "admin"), Path = Arg(4, "/snapshot.jpg") };
                    c.Start(int.Parse(Arg(1, "8081")));
                    Console.WriteLine("IP camera on http://" + c.User + ":" + c.Password + "@127.0.0.1:" + c.Port + c.Path);
                    Lines(l => { });
                    return 0;
                case "textvalue":
                    TextValueServer t = new TextValueServer { Path = Arg(2, "/value.txt") };
                    t.Start(int.Parse(Arg(1, "8082")));
                    Console.WriteLine("Value on http://127.0.0.1:" + t.Port + t.Path);
                    Lines(l => t.Value = l.Trim());
                    return 0;
                case "onvif":
                    OnvifCamera o = new OnvifCamera { User = Arg(2, "admin"), Password = Arg(3, "admin") };
                    o.Start(int.Parse(Arg(1, "8083")));
                    o.StartDiscovery();
                    Console.WriteLine("ONVIF camera " + o.Name + " at 127.0.0.1:" + o.Port + " (media /onvif/Media)");
                    Lines(l => { });
                    return 0;
                case "keypad":
                    port = int.Parse(Arg(2, "30000"));
                    using (UdpClient u = new UdpClient())
                    {
                        byte[] d = Encoding.UTF8.GetBytes("{\"code\":\"" + args[1] + "\"}");
                        u.Send(d, d.Length, "127.0.0.1", port);
                    }
                    return 0;
            }
            Console.WriteLine(Usage);
            return 1;
        }

        private static void Lines(Action<string> onLine)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try { onLine(line); }
                catch (Exception ex) { Console.WriteLine(ex.Message); }
            }
            // Standard input closed (started in the background): keep serving.
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
