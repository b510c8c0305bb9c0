/*
 * Three GarvoTix components that hold a value and push it to their OUT1 connector. Slider has no
 * inputs: its value arrives through updateValue or through updateInfo as XML elements carrying a
 * val attribute. SliderInOut has one input and copies whatever reaches it to its output.
 * Thermometer accepts either a plain value or a space-separated string starting with TEMPERATURE,
 * and on a change it also sends a message and a change notification. Slider and Thermometer save
 * their current value into an info attribute through specific, and each init registers its
 * connectors before calling base.init.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml;

namespace Logic.Components
{
    public class Slider : GarvoTix.Component
    {
        public override string execute(string info = null)
        {
            // Republishes the inherited value unchanged; Slider has no input to read from.
            outputs[0].setValue(base.value);
            Console.WriteLine("Slider changed" + base.value);
            return "";
        }

        public override int init(GarvoTix.PlugIn p)
        {
            originalUID = "Slider_OUT_Only";
            name = "SLIDER";
            company = "RENDAVO";
            version = "1.0";
            data = "05/11/2012";
            // Registers the single output that execute, updateValue and updateInfo address as
            // outputs[0], so it must exist before any of them run.
            this.addOutput("0", "0", "", "OUT1");
            return base.init(p);
        }

        public override void inChanged(object sender, GarvoTix.PropertyChangeEventArgs ca)
        {
            GarvoTix.Connector con = (GarvoTix.Connector)sender;
            GarvoTix.Component comp = con.component;
            Console.WriteLine("COMPONENT inChanged: " + comp.uid + " " + con.name);
            // The sender's component is only logged; any connector change just re-pushes the
            // current value.
            this.execute("");
        }

        public override int start()
        {
            Console.WriteLine("Slider Start");
            return 0;
        }

        public override void updateValue(object newValue, GarvoTix.Component comp, bool physical, long msDelay = 0, long msStayTime = 0, Boolean? valueAfterStayTime = null)
        {
            // Comparison is by string form, so an int 5 and a string "5" count as equal and
            // nothing is pushed; a null newValue throws at ToString.
            if (this.value.ToString() != newValue.ToString())
            {
                this.value = newValue;
                outputs[0].setValue(value);
            }
        }

        public override String updateInfo(String info)
        {
            XmlDocument dataToReturn = new XmlDocument();
            try
            {
                {
                    // With no format arguments, string.Format returns info unchanged unless it
                    // holds braces such as "{0}", which throw a FormatException that the catch
                    // below only logs.
                    dataToReturn.LoadXml(string.Format(info));
                    // Only top-level nodes are visited, which for well-formed XML is the root
                    // element; for example <s val="42"/> passes the string "42" on.
                    foreach (System.Xml.XmlElement el in dataToReturn.ChildNodes)
                    {
                        String temp = el.GetAttribute("val");
                        this.updateValue(temp);
                        // Sends the current value as a message for every element, whether or not
                        // the value changed.
                        this.outputs[0].sendMessage(value.ToString());
                    }
                }
            }
            catch (Exception e) { Console.Write(e.Message); }
            return "";
        }
        public override void specific(XmlDocument xmlLogic, XmlNode comp1)
        {
            // Persists the current value as an info attribute on the component's XML node before
            // calling base.specific.
            XmlAttribute xmlInfo = xmlLogic.CreateAttribute("info");
            xmlInfo.Value = this.value.ToString();
            comp1.Attributes.Append(xmlInfo);
            base.specific(xmlLogic, comp1);
        }

        public override int stop()
        {
            return 0;
        }
    }

    public class SliderInOut : GarvoTix.Component
    {
        public override string execute(string info = null)
        {

            // Reads IN1 directly rather than using the changed connector's payload, so any input
            // change re-reads the input and forwards it.
            this.value = inputs[0].getValue();
            outputs[0].setValue(value);
            Console.WriteLine("SliderInOut changed" + value);
            return "";
        }

        public override int init(GarvoTix.PlugIn p)
        {
            originalUID = "Slider_InOut";

            name = "SLIDERINOUT";
            company = "RENDAVO";
            version = "1.0";
            data = "05/11/2012";

            //Inputs
            this.addInput("0", "0", "float", "", "IN1");


            //Outgoing Connectors
            this.addOutput("0", "0", "float", "", "OUT1");
            return base.init(p);
        }

        public override void inChanged(object sender, GarvoTix.PropertyChangeEventArgs ca)
        {
            GarvoTix.Connector con = (GarvoTix.Connector)sender;
            GarvoTix.Component comp = con.component;
            Console.WriteLine("COMPONENT SliderInOut inChanged: " + comp.uid + " " + con.name);
            execute("");
        }

        public override int start()
        {
            Console.WriteLine("SliderInOut Start");
            return 0;
        }

        public override void updateValue(object newValue, GarvoTix.Component comp, bool physical, long msDelay = 0, long msStayTime = 0, Boolean? valueAfterStayTime = null)
        {
            // Converts to float: a non-numeric string throws FormatException and null gives 0, and
            // unlike Slider the output is set even when the value is unchanged.
            this.value = Convert.ToSingle(newValue);
            outputs[0].setValue(value);
        }

        public override int stop()
        {
            return 0;
        }
    }

    public class Thermometer : GarvoTix.Component
    {
        /// <summary>
        /// Does nothing, so input-change events have no effect and the output is driven only by
        /// updateValue.
        /// </summary>
        public override string execute(string info = null)
        {
            return "";
        }

        public override int init(GarvoTix.PlugIn p)
        {
            originalUID = "Thermometer";

            name = "Thermometer";
            company = "RENDAVO";
            version = "1.0";
            data = "02/01/2013";
            this.addOutput("0", "0", "float", "", "OUT1");
            return base.init(p);
        }

        public override void inChanged(object sender, GarvoTix.PropertyChangeEventArgs ca)
        {
            GarvoTix.Connector con = (GarvoTix.Connector)sender;
            GarvoTix.Component comp = con.component;
            Console.WriteLine("COMPONENT Switch inChanged: " + comp.uid + " " + con.name);
            execute("");
        }

        public override int start()
        {
            Console.WriteLine("Thermometer Start");
            return 0;
        }

        public override void testFunction()
        {
            Console.WriteLine("mega bomb ----------------------------------------");
        }


        public override void updateValue(object newValue, GarvoTix.Component comp, bool phyisical, long msDelay = 0, long msStayTime = 0, Boolean? valueAfterStayTime = null)
        {
            // Splitting on single spaces gives "TEMPERATURE 21" two parts and "TEMPERATURE C 21"
            // three parts, while text with no space takes the else branch.
            string[] newValues = System.Text.RegularExpressions.Regex.Split(newValue.ToString(), " ");
            if (newValues.Length > 1)
            {
                // Multi-part strings with any other first word are ignored entirely.
                if (newValues[0].ToString().ToUpper() == "TEMPERATURE")
                {
                    // Takes the third part, or the last part when there are only two: "TEMPERATURE
                    // 21" gives index min(1,2)=1, which is 21. Convert.ToInt16 throws on
                    // non-integer text or on values outside -32768..32767.
                    value = Convert.ToInt16(newValues[Math.Min(newValues.Length - 1, 2)]);
                    outputs[0].setValue(value);
                    outputs[0].sendMessage(value.ToString());
                    sendChange("Change", this);
                }
            }
            else
            {
                Console.WriteLine(name + " " + newValue?.ToString() + " " + value.ToString());
                String tempValue = newValue.ToString().ToUpper();
                String thisValue = value.ToString().ToUpper();

                // The comparison ignores case, so "on" against "ON" counts as unchanged and
                // nothing is sent.
                if (tempValue != thisValue)
                {
                    // Stores the raw object, so the value may be a string here but an Int16 after
                    // the TEMPERATURE branch.
                    value = newValue;
                    outputs[0].setValue(value);
                    outputs[0].sendMessage(newValue.ToString());
                    sendChange("Change", this);
                }
            }
        }

        public override String updateInfo(String info)
        {
            // The literal text "null" means no data, while an empty or real null info throws at
            // Substring inside the try and is only logged.
            if (info == "null") return "";
            XmlDocument dataToReturn = new XmlDocument();
            try
            {
                // A leading < selects XML with val attributes; anything else, such as "TEMPERATURE
                // 21", goes straight to updateValue.
                if (info.Substring(0, 1) == "<")
                {
                    dataToReturn.LoadXml(string.Format(info));
                    foreach (System.Xml.XmlElement el in dataToReturn.ChildNodes)
                    {
                        String temp = el.GetAttribute("val");
                        this.updateValue(temp);
                    }
                }
                else
                {
                    updateValue(info);
                }
            }
            catch (Exception e) { Console.Write("Thermometer updateInfo:" + e.Message); }
            return "";

        }

        public override int stop()
        {
            return 0;
        }

        public override void newMessage(string s, GarvoTix.Connector con, long msDelay = 0)
        {
        }
        /// <summary>
        /// Saves the value as an info attribute in the same way as Slider.specific.
        /// </summary>
        public override void specific(XmlDocument xmlLogic, XmlNode comp1)
        {
            XmlAttribute xmlInfo = xmlLogic.CreateAttribute("info");
            xmlInfo.Value = this.value.ToString();
            comp1.Attributes.Append(xmlInfo);
            base.specific(xmlLogic, comp1);
        }

    }
}
