/*
 * Keeps a rolling text log of incoming messages, newest first, and pushes it to the client. Each
 * message is prefixed with the local time in brackets, and the log is cut to its first 800
 * characters. updateInfo and updateValue replace the whole log with the given text and refresh the
 * client only on a difference; specific saves the log as an info attribute.
 */
using System;
using System.Linq;
using System.Xml;

namespace Logic.Components
{
    public class MessageLog : GarvoTix.Component
    {
        string logMessages = "";

        public override string execute(string info = null)
        {

            // Input changes only store the input's value; they add no log entry.
            value = inputs[0].getValue();


            return "";
        }
        public override int init(GarvoTix.PlugIn p)
        {
            originalUID = "MessageLog";
            name = "MessageLog";
            company = "RENDAVO";
            version = "1.0";
            data = "08/01/2013";
            return base.init(p);
        }

        public override void inChanged(object sender, GarvoTix.PropertyChangeEventArgs ca)
        {
            GarvoTix.Connector con = (GarvoTix.Connector)sender;
            GarvoTix.Component comp = con.component;
            Console.WriteLine("COMPONENT Log inChanged: " + comp.uid + " " + con.name);
            execute("");
        }
        public override int start()
        {
            Console.WriteLine("Log Start");
            return 0;

        }
        public override void testFunction()
        {
            Console.WriteLine("mega bomb ----------------------------------------");
        }
        public override void updateValue(object newValue, GarvoTix.Component comp, bool physical, long msDelay = 0, long msStayTime = 0, bool? valueAfterStayTime = null)
        {
            // Skipping identical text avoids a client refresh when the log is set to what it
            // already holds.
            if (logMessages != newValue.ToString())
            {
                logMessages = newValue.ToString();
                updateClient();
            }
        }
        public override string updateInfo(string info)
        {
            XmlDocument XMLdoc = new XmlDocument();
            try
            {
                XMLdoc.LoadXml(string.Format(info));
                foreach (XmlElement node in XMLdoc.ChildNodes)
                {
                    string newVal = node.GetAttribute("val");
                    updateValue(newVal);
                }
            }
            catch (Exception err)
            {
                Console.Write(err.Message);
            }
            return "";
        }
        public override int stop()
        {
            return 0;

        }
        public override void specific(System.Xml.XmlDocument xmlLogic, System.Xml.XmlNode comp1)
        {
            var attribute = xmlLogic.CreateAttribute("info");
            attribute.Value = logMessages;
            comp1.Attributes.Append(attribute);
            base.specific(xmlLogic, comp1);
        }

        public override void newMessage(string s, GarvoTix.Connector con, long msDelay = 0)
        {
            value = s;
            // Prepending puts the newest entry first, so the 800-character cut drops the oldest
            // text, possibly partway through an entry.
            logMessages = "[" + DateTime.Now.ToString() + "] " + (string)value + "\n" + logMessages;
            if (logMessages.Length > 800)
                logMessages = logMessages.Substring(0, 800);
            updateClient();


        }
    }
}
