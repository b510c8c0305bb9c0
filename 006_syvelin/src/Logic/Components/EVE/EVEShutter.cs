/*
 * Bridges a one-byte parameter between the logic graph and the EVE server. Outgoing values are
 * converted with Convert.ToByte and sent by parameterID, either at once through the physical
 * overload of updateValue or, through the message overload, only when they differ from the stored
 * value. Incoming frames are read as a char and narrowed to a byte, in parameterChanged directly
 * and through busChangeValue and busChangeEvent for bus traffic. After each update the value is
 * mirrored into content and, except in the bus path, the first output.
 */
using syvelin.Eden;
using GarvoTix;
using System;
using System.Xml;

namespace Logic.Components.EVE
{
    public class EVEShutter : EVEParameter
    {



        public EVEShutter()
        {
            sendToEditor = true;

        }

        public override int init(PlugIn p)
        {
            EVEComponentType = EVEComponentTypes.EVEShutter;
            plugin = p;
            setComponentInitVar();
            name = "EVEShutter";
            setOriginalUID();
            addInput("0", "0", "bool", "IN1", "");
            addOutput("0", "0", "string", "OUT1", "");
            addOutput("0", "0", "int", "OUT2", "");
            return 1;
        }

        public override void inChanged(object sender, PropertyChangeEventArgs ca)
        {

        }

        public override string updateInfo(string info)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(string.Format(info));
                foreach (XmlElement item in doc.ChildNodes)
                {
                    var x = item.GetAttribute("val");
                    // Each root element's val attribute is passed as text, so it must parse as 0
                    // to 255 for Convert.ToByte later.
                    updateValue(x);
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
            }
            return "";
        }

        /// <summary>
        /// This overload sends whenever the component is not inhibited, with no comparison against
        /// the stored value.
        /// </summary>
        public override void updateValue(object newValue, bool physical)
        {
            if (inibited)
                return;
            if (_value == null)
            {
                value = newValue.ToString().ToUpper();
            }

            value = newValue;
            // Convert.ToByte parses text such as "128"; values above 255, negatives or non-numeric
            // text throw and nothing is sent.
            EVEBase.oEve.eve.SendParameterValueAsByte((uint)parameterID, Convert.ToByte(value), physical);
            outputs[0].setValue(value);
            content = value.ToString();
        }

        public override void updateValue(object newValue, GarvoTix.Message msg = null)
        {
            if (inibited)
                return;
            bool firstValue = _value == null;
            if (firstValue)
            {
                value = newValue.ToString().ToUpper();
            }

            // Compares upper-cased text with the stored value, so "50" against a stored 50 counts
            // as equal and nothing is sent unless sendIfEqual is set or no value was stored yet.
            if (newValue.ToString().ToUpper() != value.ToString() || sendIfEqual || firstValue)
            {
                value = newValue;
                // Values sent through this overload always go out with physical set to false.
                EVEBase.oEve.eve.SendParameterValueAsByte((uint)parameterID, Convert.ToByte(value), false);
            }

            outputs[0].setValue(value);
            content = value.ToString();
        }



        public override int parameterChanged(IFrame o)
        {

            // The frame's char is narrowed to a byte, which becomes both the value and the first
            // output.
            byte val = (byte)o.GetAsChar();
            value = val;
            content = value.ToString();
            outputs[0].setValue(value);
            return 1;
        }

        public override void specific(XmlDocument xmlLogic, XmlNode comp)
        {
            XmlAttribute attr = xmlLogic.CreateAttribute("type");
            attr.Value = "info";
            comp.Attributes.Append(attr);

            attr = xmlLogic.CreateAttribute("info");
            attr.Value = value.ToString();
            comp.Attributes.Append(attr);
        }

        public override void busChangeValue(object newVal, Component.eChangeType changeType)
        {

            syvelin.Eden.Frame fr = (syvelin.Eden.Frame)newVal;

            // Unlike the text parameter, the byte is stored in value before the message is queued,
            // and the queued message carries that byte.
            value = (byte)fr.GetAsChar();

            MessageManager.add("EVEServer", null, this, value, changeType);
        }

        public override void busChangeEvent(GarvoTix.Message msg)
        {
                    lastChangeMessage = msg;
                    // Convert.ToByte accepts the byte or its text form; no equality check is made,
                    // and the first output is not updated here.
                    byte val = Convert.ToByte(msg.value);
                    value = val;
                    content = value.ToString();
                    sendChange(value.ToString(), this, msg);               
        }
    }
}
