/*
 * Turns incoming text or XML into a single output value, pushes it through output OUT1 and raises
 * a change event. updateInfo unwraps XML val attributes or passes plain text to updateValue.
 * updateValue either converts a "LUMINANCE ..." reading by subtracting it from 1000, or stores a
 * single token when it differs from the current value. specific saves the current value as the
 * info attribute.
 */
using System;
using System.Linq;
using System.Xml;
using GarvoTix;

namespace Logic.Components
{
    public class Luminance : GarvoTix.Component
    {

        public override string execute(string info = null)
        {
            return "";
        }

        public override int init(GarvoTix.PlugIn p)
        {
            originalUID = "Luminance";
            name = "Luminance";
            company = "RENDAVO";
            version = "1.0";
            data = "02/01/2013";

            addOutput("0", "0", "float", "", "OUT1");
            return base.init(p);
        }

        public override void inChanged(object sender, GarvoTix.PropertyChangeEventArgs ca)
        {
            GarvoTix.Connector con = (GarvoTix.Connector)sender;
            GarvoTix.Component comp = con.component;
            Console.WriteLine("COMPONENT Switch inChanged: " + comp.uid + " " + con.name);
            // execute returns an empty string here, so input changes are only logged.
            execute("");
        }
        public override int start()
        {
            Console.WriteLine("Luminance Start");
            return 0;

        }
        public override void testFunction()
        {
            Console.WriteLine("mega bomb ----------------------------------------");
        }
        public override void updateValue(object newValue, GarvoTix.Component comp, bool physical, long msDelay = 0, long msStayTime = 0, bool? valueAfterStayTime = null)
        {
            // Splits on single spaces, so two spaces in a row produce an empty token.
            string[] split2 = System.Text.RegularExpressions.Regex.Split(newValue.ToString(), " ");

            // Text with several tokens is used only when the first token is LUMINANCE, compared
            // without case; any other multi-token text is ignored.
            if (split2.Length>1)
            {
                if (split2[0].ToString().ToUpper() == "LUMINANCE")
                {
                    // Reads the third token if present, otherwise the second. "LUMINANCE 300"
                    // gives 1000 - 300 = 700. "LUMINANCE x 250" gives 750. A non-numeric token
                    // makes Convert.ToInt16 throw.
                    value = 1000 - Convert.ToInt16(split2[Math.Min(split2.Length - 1, 2)]);
                    outputs[0].setValue(value);
                    outputs[0].sendMessage(value.ToString());
                    
                    sendChange("Change", this);
                }
            }
            else
            {
                Console.WriteLine(name + " " + newValue?.ToString() + " " + value.ToString());

                string newVal = newValue.ToString().ToUpper();
                // The comparison ignores case and is done on string forms, so "on" does not
                // replace an existing "ON", and no event is raised.
                if (newVal != value.ToString().ToUpper())
                {
                    // Stores the raw incoming object rather than the upper-cased copy.
                    value = newValue;
                    outputs[0].setValue(value);
                    outputs[0].sendMessage(newValue.ToString());
                    sendChange("Change", this);

                }
            }
        }
        public override string updateInfo(string info)
        {
            // The literal text "null" is treated as no information.
            if (info == "null")
                return "";
            XmlDocument XMLdoc = new XmlDocument();
            try
            {
                // Input starting with "<" is parsed as XML. An empty string makes Substring throw,
                // and the error is caught and printed below.
                if (info.Substring(0, 1) == "<")
                {
                    XMLdoc.LoadXml(string.Format(info));
                    foreach (XmlElement node in XMLdoc.ChildNodes)
                    {
                        string newVal = node.GetAttribute("val");
                        // Each top-level element's val attribute is applied in turn.
                        this.updateValue(newVal);
                    }
                }
                else
                {
                    this.updateValue(info);
                }
            }
            catch (Exception err)
            {
                Console.Write("Luminance updateInfo:" + err.Message);
            }
            return "";
        }
        public override int stop()
        {
            return 0;

        }
        public override void newMessage(string s, Connector con, long msDelay = 0)
        {
            Console.WriteLine(s);
        }
        public override void specific(System.Xml.XmlDocument xmlLogic, System.Xml.XmlNode comp1)
        {
            var attribute = xmlLogic.CreateAttribute("info");
            // Persists the current value as text so it can be fed back through updateInfo.
            attribute.Value = value.ToString();
            comp1.Attributes.Append(attribute);
            base.specific(xmlLogic, comp1);
        }
    }
}
