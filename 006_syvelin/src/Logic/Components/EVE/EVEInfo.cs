/*
 * Bridges a text-valued parameter between the logic graph and the EVE server. Values from the
 * server arrive either as a frame in parameterChanged or through the bus: busChangeValue queues
 * the frame's text with MessageManager, and busChangeEvent later stores it and raises the change.
 * Values going out pass through updateValue, which formats numbers with the invariant culture and
 * sends them as text by parameterID. The shared value field holds the current text that specific
 * writes into the logic XML.
 */
using GarvoTix;
using System;
using System.Globalization;
using System.Xml;

namespace Logic.Components.EVE
{
    public class EVEInfo : EVEParameter
    {
        public override string execute(string info = null)
        {
            // Reads the first input, cast to string, and passes it straight through to the first
            // output.
            value = (string)inputs[0].getValue();
            outputs[0].setValue(value);
            return "";
        }

        private double valueNumber = 0.0;

        public EVEInfo()
        {
            sendToEditor = true;
        }

        public override int init(PlugIn p)
        {
            EVEComponentType = EVEComponentTypes.EVEInfo;
            plugin = p;
            setComponentInitVar();
            name = "EVEInfo";
            setOriginalUID();
            // One bool input and two outputs; every method in this class reads or writes only
            // index 0.
            addInput("0", "0", "bool", "IN1", "");
            addOutput("0", "0", "string", "OUT1", "");
            addOutput("0", "0", "int", "OUT2", "");
            return 1;
        }
        public override void inChanged(object sender, PropertyChangeEventArgs ca)
        {

        }

        public override string getValueAsString()
        {
            // A null value means nothing has been received or set yet, so callers get
            // ValueNotReady instead of an empty string.
            if (value == null)
                throw new ValueNotReady(this);
            try
            {
                return value.ToString();
            }

            catch (ValueNotReady r)
            {
                throw new ValueNotReady("ValueNotReady", r, this);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public override string updateInfo(string info)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                // The info text must be a whole XML document; its root element's val attribute
                // becomes the new value.
                doc.LoadXml(string.Format(info));
                foreach (XmlElement item in doc.ChildNodes)
                {
                    var x = item.GetAttribute("val");
                    updateValue(x);
                }
            }
            catch (Exception ex)
            {
                // Bad XML or a missing root is only written to the console, and the method still
                // returns an empty string.
                Console.Write(ex.Message);
            }
            return "";
        }

        public override int parameterChanged(global::syvelin.Eden.IFrame o)
        {
            string val = o.GetAsString();
            value = val;
            try
            {
                // Only lastInfoReceived gets commas in place of dots; value and the output keep
                // the original text, e.g. "21.5" is stored there as "21,5" but output as "21.5".
                val = val.Replace(".", ",");
                lastInfoReceived = val;
                outputs[0].setValue(value);
            }
            catch (Exception except)
            {
                Console.WriteLine("----------------");
                Console.WriteLine(parameterID.ToString() + " " + parameterName + " " + value + "\n");
                Console.WriteLine("");
                Console.WriteLine(except.Message);
                Console.WriteLine("----------------");
            }
            return 1;
        }

        public override void specific(XmlDocument xmlLogic, XmlNode comp)
        {
            XmlAttribute attr = xmlLogic.CreateAttribute("type");
            attr.Value = "info";
            comp.Attributes.Append(attr);

            attr = xmlLogic.CreateAttribute("info");
            // ToString is called on value, so it must be set before the component is saved.
            attr.Value = value.ToString();
            comp.Attributes.Append(attr);
        }

        public override void updateValue(object newValue, bool physical)
        {
            // Null input and an inhibited component are both ignored without sending anything.
            if (newValue == null)
                return;
            if (inibited)
                return;
            if (_value == null)
            {
                value = newValue.ToString().ToUpper();
            }

            if (newValue.GetType().Name == "Double")
            {
                // Doubles use "G" with the invariant culture, so 21.5 goes out as "21.5" whatever
                // the machine's locale.
                value = ((double)newValue).ToString("G", CultureInfo.InvariantCulture);
                string s = (string)value;
                EVEBase.oEve.eve.SendParameterValueAsString((uint)parameterID, s, physical);
                return;
            }
            // Floats go out with "F" and the invariant culture, e.g. 21.5f as "21.50".
            if (newValue.GetType().Name == "Single")
            {
                value = ((float)newValue).ToString("F", CultureInfo.InvariantCulture);
                string s = (string)value;
                EVEBase.oEve.eve.SendParameterValueAsString((uint)parameterID, s, physical);
                return;
            }
            // Any other type is sent as its plain ToString text.
            value = newValue.ToString();
            EVEBase.oEve.eve.SendParameterValueAsString((uint)parameterID, ((string)value).ToString(), physical);
        }

        public override void busChangeValue(object newVal, Component.eChangeType changeType)
        {

            global::syvelin.Eden.Frame fr = (global::syvelin.Eden.Frame)newVal;

            string val = fr.GetAsString();

            // The frame's text is only queued here; value is changed later, when busChangeEvent
            // handles the queued message.
            MessageManager.add("EVEServer", null, this, val, changeType);
        }

        public override void busChangeEvent(GarvoTix.Message msg)
        {
            lastChangeMessage = msg;
            string val = msg.value.ToString();
            try
            {
                // The current value is compared as text, so "50" against a stored "50" ends the
                // event with no change sent.
                if (sendEventOnlyOnValueChange)
                {
                    // If value is still null, ToString throws here and the catch below skips the
                    // check, so the first value always goes through.
                    if (val == value.ToString())
                        return;
                }
            }
            catch
            {

            }

            try
            {

                // The stored value, the content text, the change notification and the first output
                // all receive the same text.
                value = val;
                content = value.ToString();
                sendChange(val, this, msg);
                outputs[0].setValue(value);
            }
            catch (Exception)
            {
                Console.WriteLine(1);
            }
        }
    }
}
