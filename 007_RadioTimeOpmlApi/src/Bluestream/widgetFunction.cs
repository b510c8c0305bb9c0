/*
 * Turns the state of up to four byte selectors, four enable switches, a power switch and a beep
 * switch into one HTTP GET request to a device at ip and port. configure attaches one shared
 * handler to every control that is set, so any change rebuilds the whole query string from the
 * current value of all ten controls, and each request carries the complete state. The URL is
 * logged through baseObject, then the request is started in the background. ip, port, baseObject
 * and the controls must be assigned before configure runs.
 */
using Bluestream_Plugin;
using GarvoTix;
using Logic.Components.EVE;
using Load_Plugin;
using System;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarvoTix.Components;
using System.Net;

namespace Bluestream
{
    public class widgetFunction
    {
        
        public EVEInfo mainComponent;
        public EVEParameter source;

        public Bluestream_Base baseObject;

        public EVEByte output1;
        public EVEByte output2;
        public EVEByte output3;
        public EVEByte output4;

        public EVESwitch output1en;
        public EVESwitch output2en;
        public EVESwitch output3en;
        public EVESwitch output4en;

        public string ip;
        public string port;

        public EVESwitch onoff;
        public EVESwitch beep;
        
        public string componentEnabled;

        /// <summary>
        /// Call once after the fields are set; a second call adds the handler again, so each change
        /// would send two requests.
        /// </summary>
        public void configure()
        {
            if (output1 != null)
            {
                output1.Change += Output_Change;
            }
            if (output2 != null)
            {
                output2.Change += Output_Change;
            }
            if (output3 != null)
            {
                output3.Change += Output_Change;
            }
            if (output4 != null)
            {
                output4.Change += Output_Change;
            }

            if (output1en != null)
            {
                output1en.Change += Output_Change;
            }
            if (output2en != null)
            {
                output2en.Change += Output_Change;
            }
            if (output3en != null)
            {
                output3en.Change += Output_Change;
            }
            if (output4en != null)
            {
                output4en.Change += Output_Change;
            }
           
            if (onoff != null)
            {
                onoff.Change += Output_Change;
            }
            if (beep != null)
            {
                beep.Change += Output_Change;
            }
        }

        /// <summary>
        /// sender and ca are not used: the request is built from the current value of every
        /// control, whichever one fired.
        /// </summary>
        void Output_Change(object sender, ComponentChangeEventArgs ca)
        {
            // Selector values are sent one higher than stored, so a byte value of 0 goes out as
            // Out1=1 and 3 as Out1=4.
            string out1 = (output1.getValueAsInt() + 1).ToString();
            string out2 = (output2.getValueAsInt() + 1).ToString();
            string out3 = (output3.getValueAsInt() + 1).ToString();
            string out4 = (output4.getValueAsInt() + 1).ToString();

            // Enable flags appear only for switches that are on; an off switch leaves its
            // parameter out of the query.
            string options = "";
            if (output1en.getValueAsBoolean())
                options += "&En1=1";
            if (output2en.getValueAsBoolean())
                options += "&En2=2";
            if (output3en.getValueAsBoolean())
                options += "&En3=3";
            if (output4en.getValueAsBoolean())
                options += "&En4=4";

            // Power and beep are always sent: on gives 1 and off gives 2, so power on with beep
            // off appends "&Pwr=1&bp=2".
            if (onoff.getValueAsBoolean())
                options += "&Pwr=1";
            if (!onoff.getValueAsBoolean())
                options += "&Pwr=2";

            if (beep.getValueAsBoolean())
                options += "&bp=1";
            if (!beep.getValueAsBoolean())
                options += "&bp=2";

            // With all selectors at 0, only the first enable on, power on and beep off, the query
            // is Out1=1&Out2=1&Out3=1&Out4=1&En1=1&Pwr=1&bp=2.
            string url = "http://" + ip + ":" + port + "/tlwdemo.cgi?Out1=" + out1 + "&Out2=" + out2 + "&Out3=" + out3 + "&Out4=" + out4 + options;
            baseObject.EVEdebug(url, null);

            // A new WebClient is made for each change; DownloadDataAsync returns at once and the
            // downloaded data is not read, so the handler never waits for the device.
            WebClient client = new WebClient();
            client.DownloadDataAsync(new Uri(url));
        }

      
    }
}
