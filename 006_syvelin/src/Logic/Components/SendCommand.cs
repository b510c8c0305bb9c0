/*
 * Forwards a command text to whatever is connected to the single output. updateInfo reads each
 * element's val attribute into command, and sends it only when the element's event attribute is
 * click. updateValue sends any given value straight away without storing it, and specific saves
 * the command as a command attribute.
 */
using System;
using System.Linq;
using System.Xml;

namespace Logic.Components
{
    public class SendCommand : GarvoTix.Component
    {
        public string command = "";

        public override int init(GarvoTix.PlugIn p)
        {
            originalUID = "SendCommand";
            name = "SendCommand";
            company = "RENDAVO";
            version = "1.0";
            data = "05/11/2012";

            addOutput("0", "0", "float", "", "OUT1");

            return base.init(p);
        }

        public override void updateValue(object newValue, GarvoTix.Component comp, bool physical, long msDelay = 0, long msStayTime = 0, bool? valueAfterStayTime = null)
        {
            
            outputs[0].sendMessageToConnectedComponents(newValue.ToString());
        }
        public override string updateInfo(string info)
        {
            XmlDocument XMLdoc = new XmlDocument();
            try
            {
                // Malformed XML throws here and is caught below, leaving command unchanged.
                XMLdoc.LoadXml(info);
                foreach (XmlElement node in XMLdoc.ChildNodes)
                {
                    string evName = node.GetAttribute("event");
                    // With another event, or none (GetAttribute then returns an empty string), the
                    // text is only stored, so a value can be set without being sent.
                    if (evName == "click")
                    {
                        string newVal = node.GetAttribute("val");
                        this.command = newVal;

                        outputs[0].sendMessageToConnectedComponents(this.command);

                    }
                    else
                    {
                        string newVal = node.GetAttribute("val");
                        this.command = newVal;
                    }
 
                }
            }
            
                catch (Exception err)
                {
                Console.Write(err.Message);
                }
            return "";
        }

        public override void specific(System.Xml.XmlDocument xmlLogic, System.Xml.XmlNode comp1)
        {
            var attribute = xmlLogic.CreateAttribute("command");
            attribute.Value = command.ToString();
            comp1.Attributes.Append(attribute);
            base.specific(xmlLogic, comp1);
        }
    }
}
