/*
 * Holds a colour value and passes changes on. A new value is converted to an unsigned 32-bit
 * number and logged as eight hex digits. When its text differs from the stored value, it is
 * stored, sent on the single float output and announced as a change. updateInfo routes the val
 * attribute of the XML root through the same path, and specific saves the value as an info
 * attribute.
 */
using System;
using System.Linq;
using System.Xml;
using GarvoTix;

namespace Logic.Components
{
    public class Colors : GarvoTix.Component
    {
        public int hsb = 0;

        public override int init(GarvoTix.PlugIn p)
        {
            originalUID = "Colors";
            name = "Colors";
            company = "RENDAVO";
            version = "1.0";
            data = "24/03/2013";
            addOutput("0", "0", "float", "", "OUT1");
            addInput("0", "0", "float", "", "IN1");


            return base.init(p);
        }

       
        public override void updateValue(object newValue, GarvoTix.Component comp, bool physical, long msDelay = 0, long msStayTime = 0, bool? valueAfterStayTime = null)
        {
            
            // The stored value is upper-cased before the comparison below, while newValue is
            // compared as given.
            value = value.ToString().ToUpper();
            // Accepts a decimal string or a number, e.g. "16711680" logs as 00FF0000; text that is
            // not a decimal in range throws before anything is stored, and updateInfo catches
            // that.
            uint ccolor = Convert.ToUInt32(newValue);
            
            Console.WriteLine("Color from eve remote: "+ccolor.ToString("X8"));
            
            if (newValue.ToString() != value.ToString().ToUpper())
            {
                
                value = newValue;
                outputs[0].sendMessageToConnectedComponents(value.ToString());
                sendChange("Changed", this);

            }
        }

       
        
        public override string updateInfo(string info)
        {
            XmlDocument XMLdoc = new XmlDocument();
            try
            {
                XMLdoc.LoadXml(string.Format(info));
                // The document's element children are visited; the root's val attribute goes
                // through the single-argument updateValue.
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
        public override void newMessage(string s, Connector con, long msDelay = 0)
        {
            
            string mex=s.Substring(0, 3);
        }
        public override void specific(System.Xml.XmlDocument xmlLogic, System.Xml.XmlNode comp1)
        {
            var attribute = xmlLogic.CreateAttribute("info");
            attribute.Value = value.ToString();
            comp1.Attributes.Append(attribute);
            base.specific(xmlLogic, comp1);
        }
    }
}
