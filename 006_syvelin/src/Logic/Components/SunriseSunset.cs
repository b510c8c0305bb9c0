/*
 * Drives one bool output true between today's sunrise and sunset. A timer set up in init fires
 * every 5000 ms and calls execute. execute downloads an XML sun-times document for the current day
 * and month, reads the sunrise and sunset times, and compares them with the local clock. start and
 * stop resume and pause the timer, and Dispose releases it.
 */
using System;
using System.Linq;
using System.Timers;
using System.Xml;
using System.Net;

namespace Logic.Components
{
    class SunriseSunset : GarvoTix.Component, IDisposable
    {
        public void Dispose() { aTimer.Dispose(); }
        public string longitude = "";
        public string lat = "";
        System.Timers.Timer aTimer = new System.Timers.Timer();

        public override string execute(string info = null)
        {
            using (WebClient client = new WebClient())
            {
                //Get items from website
                string returnedString = client.DownloadString("http://www.earthtools.org/sun/40.71417/11.00639/" + System.DateTime.Now.Day.ToString() + "/" + System.DateTime.Now.Month.ToString() + "/+1/" + (System.DateTime.Now.IsDaylightSavingTime() ? "1" : "0"));

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(returnedString);

                XmlNodeList nodeList1;
                nodeList1 = doc.SelectNodes("sun/morning/sunrise");
                string sunrise = "";
                // If several nodes match, the last one's text wins. No match leaves an empty
                // string, which Convert.ToDateTime rejects with an exception.
                foreach (XmlNode node in nodeList1)
                {
                    sunrise = node.InnerText;
                }
                XmlNodeList nodeList2;
                nodeList2 = doc.SelectNodes("sun/evening/sunset");
                string sunset = "";
                foreach (XmlNode node in nodeList2)
                {
                    sunset = node.InnerText;
                }
                Console.WriteLine(sunrise);
                Console.WriteLine(sunset);

                // Time-only text such as 06:12:30 parses to that time on today's date, so the
                // check below tests the current moment against today's window.
                DateTime dt_sunrise = Convert.ToDateTime(sunrise);
                DateTime dt_sunset = Convert.ToDateTime(sunset);
                var dt_now = DateTime.Now;

                Boolean TOOL = false;

                if (dt_now > dt_sunrise && dt_now < dt_sunset)
                {
                    TOOL = true;
                }
                // The output is written only when the computed state differs from what it
                // currently holds.
                if (TOOL != (Boolean)this.outputs[0].getValue())
                {
                    this.outputs[0].setValue(TOOL);
                }

                Console.WriteLine("Light :" + TOOL.ToString());
 
            }
            return "";
        }

        public override int init(GarvoTix.PlugIn p)
        {

            //Timer Related
            aTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            aTimer.Interval = 5000;
            aTimer.Start();


            aTimer.Enabled = true;
            this.addOutput("0", "0", "bool", "", "OUT1");

            return base.init(p);
        }

        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            execute("");
        }


        public override void inChanged(object sender, GarvoTix.PropertyChangeEventArgs ca)
        {

        }

        public override int start()
        {
            Console.WriteLine("SunriseSunset Start");
            aTimer.Start();
            return 0;
        }

        public override int stop()
        {
            aTimer.Stop();
            return 0;
        }
    }
}
