// Stand-in console program: runs the messaging web services and the SMTP sink on loopback
// until Enter is pressed.
//   mono MessagingServices.exe [httpPort] [smtpPort] [device ...]
// where a device is licence:user:devicetype:deviceid (devicetype android, ios or wns).
using System;

namespace MessagingServices
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int httpPort = args.Length > 0 ? int.Parse(args[0]) : 8025;
            int smtpPort = args.Length > 1 ? int.Parse(args[1]) : 2525;
            using (WebServices web = new WebServices())
            using (SmtpSink smtp = new SmtpSink())
            {
                for (int i = 2; i < args.Length; i++)
                {
                    string[] p = args[i].Split(new[] { ':' }, 4);
                    web.Devices.Add(new Device { LicenseID = p[0], Username = p[1], DeviceType = p[2], DeviceID = p[3] });
                }
                web.CertificateFolder = Environment.CurrentDirectory;
                web.Start(httpPort);
                smtp.Start(smtpPort);
                Console.WriteLine("Web services on " + web.BaseUrl + ", SMTP sink on 127.0.0.1:" + smtp.Port + ". Enter stops.");
                Console.ReadLine();
            }
            return 0;
        }
    }
}
