/*
 * Launches an external process whose command line is set through XML configuration. The command is
 * set by updateInfo and written back by specific; each incoming message runs it. The message text
 * and the connector are ignored, and nothing happens until a command has been stored.
 */
using System;
using System.Linq;
using System.Xml;
using System.Timers;
using GarvoTix;

namespace Logic.Components
{
    public class Command : GarvoTix.Component
    {
        public override int init(PlugIn p)
        {
            originalUID = "Command";
            name = "Command";
            company = "RENDAVO";
            version = "1.0";
            data = "05/04/2013";
            // Registers one float input, IN1; messages arriving on it trigger newMessage.
            addInput("0", "0", "float", "", "IN1");


            return base.init(p);
        }

        string command;
        public override void newMessage(string s, Connector con, long msDelay = 0)
        {
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            // The process objects are created before this check, but nothing is started when no
            // command has been configured yet.
            if (command == null)
                return;
            // Splits at the first space only. For "notepad a.txt", FileName is "notepad" and
            // Arguments is " a.txt", keeping the leading space; a command with no space is used
            // whole as the file name.
            int index = command.IndexOf(" ");
            if (index < 0)
            {
                startInfo.FileName = command;
            }
            else
            {
                string fname = command.Substring(0, index);
                startInfo.FileName = fname;
                startInfo.Arguments = command.Substring(index, command.Length - index);
            }
            process.StartInfo = startInfo;
            process.Start();
        }

        public override string updateInfo(string newInfo)
        {
            if (newInfo != null)
            {
                // Stored before parsing, so it is kept even when the XML is malformed.
                lastInfoReceived = newInfo;
                XmlDocument XMLdoc = new XmlDocument();
                try
                {
                    XMLdoc.LoadXml(newInfo);


                    foreach (XmlElement node in XMLdoc.ChildNodes)
                    {
                        // Each top-level element's val attribute overwrites the command, so the
                        // last one wins.
                        command = node.GetAttribute("val");

                    }
                }
                catch (Exception err)
                {
                    Console.Write(err.Message);
                }


            }
            return "";
        }
        public override void specific(System.Xml.XmlDocument xmlLogic, System.Xml.XmlNode comp1)
        {
            var attribute = xmlLogic.CreateAttribute("info");
            // Saves the current command as the component's info attribute, the same text
            // updateInfo reads back.
            attribute.Value = command;
            comp1.Attributes.Append(attribute);
            base.specific(xmlLogic, comp1);
        }
    }
}
