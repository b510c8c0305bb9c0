// Stand-in for the sun-times web service the SunsetSunrise plug-in asks
// (http://127.0.0.1/webserver/logic/plugins/SunriseSunset/sunTime.php?long=..&lat=..), which is not in the tree.
// An HttpListener on 127.0.0.1 that computes today's (UTC) sunrise and sunset from the coordinates with the
// sunrise equation and answers {"sunrise":"HH:MM","sunset":"HH:MM"} in UTC.
// Run by hand (as root, port 80 as the plug-in asks): mono SunTimeService.exe [PORT]  (stops on Enter), or start it in-process.
using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;

namespace SunTimeService
{
    public class SunTimeService : IDisposable
    {
        public const string Path = "/webserver/logic/plugins/SunriseSunset/sunTime.php";

        private HttpListener listener;
        private Thread thread;

        public int Port { get; private set; }

        /// <summary>Requests answered so far.</summary>
        public int Requests { get; private set; }

        public void Start(int port = 80)
        {
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            try { listener?.Stop(); listener?.Close(); } catch { }
            listener = null;
        }

        public void Dispose() => Stop();

        public static int Main(string[] args)
        {
            using (var service = new SunTimeService())
            {
                service.Start(args.Length > 0 ? int.Parse(args[0]) : 80);
                Console.WriteLine("SunTimeService on http://127.0.0.1:" + service.Port + Path + " (Enter stops)");
                Console.ReadLine();
            }
            return 0;
        }

        private void Loop()
        {
            HttpListener l = listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch { return; }
                try { Answer(ctx); }
                catch { }
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            string body;
            int status = 200;
            double longitude, latitude;
            if (ctx.Request.Url.AbsolutePath != Path)
            {
                status = 404;
                body = "{\"error\":\"not found\"}";
            }
            else if (!TryCoordinate(ctx.Request.QueryString["long"], out longitude) || !TryCoordinate(ctx.Request.QueryString["lat"], out latitude))
            {
                status = 400;
                body = "{\"error\":\"long and lat are required\"}";
            }
            else
            {
                DateTime sunrise, sunset;
                SunTimes(DateTime.UtcNow.Date, latitude, longitude, out sunrise, out sunset);
                body = "{\"sunrise\":\"" + sunrise.ToString("HH:mm", CultureInfo.InvariantCulture) + "\",\"sunset\":\"" + sunset.ToString("HH:mm", CultureInfo.InvariantCulture) + "\"}";
                Requests++;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        // The caller formats the numbers with its own culture, so a decimal comma is accepted too.
        private static bool TryCoordinate(string text, out double value)
        {
            value = 0;
            return !string.IsNullOrEmpty(text) && double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Sunrise and sunset (UTC) of the given UTC date by the sunrise equation (mean anomaly, equation of
        /// centre, ecliptic longitude, solar transit, hour angle with -0.833° for refraction and the sun's
        /// radius). Longitude east positive. With no sunrise (polar night) both are the solar noon; with no
        /// sunset (midnight sun) they are noon -/+ 12 hours.
        /// </summary>
        public static void SunTimes(DateTime dateUtc, double latitude, double longitude, out DateTime sunrise, out DateTime sunset)
        {
            DateTime j2000 = new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            double n = Math.Round((dateUtc.Date.AddHours(12) - j2000).TotalDays);
            double meanSolarTime = n - longitude / 360.0;
            double m = Normalize(357.5291 + 0.98560028 * meanSolarTime);
            double c = 1.9148 * Sin(m) + 0.0200 * Sin(2 * m) + 0.0003 * Sin(3 * m);
            double lambda = Normalize(m + c + 180.0 + 102.9372);
            double transit = meanSolarTime + 0.0053 * Sin(m) - 0.0069 * Sin(2 * lambda);
            double sinDeclination = Sin(lambda) * Sin(23.4397);
            double cosDeclination = Math.Cos(Math.Asin(sinDeclination));
            double cosHourAngle = (Sin(-0.833) - Sin(latitude) * sinDeclination) / (Cos(latitude) * cosDeclination);
            double hourAngle = Math.Acos(Math.Max(-1.0, Math.Min(1.0, cosHourAngle))) * 180.0 / Math.PI;
            sunrise = j2000.AddDays(transit - hourAngle / 360.0);
            sunset = j2000.AddDays(transit + hourAngle / 360.0);
        }

        private static double Sin(double degrees) { return Math.Sin(degrees * Math.PI / 180.0); }

        private static double Cos(double degrees) { return Math.Cos(degrees * Math.PI / 180.0); }

        private static double Normalize(double degrees)
        {
            degrees %= 360.0;
            return degrees < 0 ? degrees + 360.0 : degrees;
        }
    }
}
