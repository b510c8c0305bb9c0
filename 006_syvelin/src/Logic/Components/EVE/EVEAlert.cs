/*
 * Mirrors one byte-valued bus parameter in both directions. Logic-side values enter through
 * updateValue, which sends a byte for parameterID and refreshes the output and content. Bus frames
 * arrive in busChangeValue, which decodes a byte and queues it on the message manager under
 * EVEServer. busChangeEvent applies a message's value, keeps it as lastChangeMessage and calls
 * sendChange. parameterChanged writes a frame's byte straight to value, content and output.
 */
using syvelin.Eden;
using System;
using System.Linq;
using System.Xml;

namespace Logic.Components.EVE
{
    public class EVEAlert : EVEParameter
    {
        public override String execute(string info = null)
        {
            value = (string)inputs[0].getValue();
            outputs[0].setValue(value);
            return "";
        }

        public EVEAlert()
        {
            sendToEditor = true;
        }
        public override int init(GarvoTix.PlugIn p)
        {
            EVEComponentType = EVEComponentTypes.EVEAlert;
            plugin = p;
            this.value = 0;

            this.setComponentInitVar();
            name = "EVEAlert";
            this.setOriginalUID();

            this.addInput("0", "0", "bool", "IN1");

            this.addOutput("0", "0", "string", "OUT1");
            this.addOutput("0", "0", "int", "OUT2");
            return 1;
        }

        public override void inChanged(object sender, GarvoTix.PropertyChangeEventArgs ca)
        {
        }


        public override void updateValue(object newValue, GarvoTix.Message msg = null)
        {
            // While inibited is set the update is dropped entirely, including the output and
            // content refresh.
            if (this.inibited)
                return;
            // On the very first update, value is seeded with the uppercased text. The comparison
            // below then sees equality, but firstValue still forces a send.
            bool firstValue = this._value == null;
            if (firstValue)
            {
                this.value = newValue.ToString().ToUpper();
            }
            if (newValue.ToString().ToUpper() != value.ToString() || sendIfEqual || firstValue)
            {
                value = newValue;
                string text = value.ToString().ToUpper();
                // Byte encoding: the text TRUE sends 1 and FALSE sends 0. Anything else goes
                // through Convert.ToByte, so 7 sends 7, while a number outside 0-255 or
                // non-numeric text makes Convert throw.
                EVEBase.oEve.eve.SendParameterValueAsByte((uint)parameterID, text == "TRUE" ? (byte)1 : (text == "FALSE" ? (byte)0 : Convert.ToByte(value)), false);
            }
            outputs[0].setValue(value);
            content = value.ToString();
        }


        override public int parameterChanged(IFrame o)
        {
            Byte tval = (Byte)o.GetAsChar();
            value = tval;
            content = value.ToString();
            outputs[0].setValue(value);
            return 1;
        }

        override public void specific(XmlDocument xmlLogic, XmlNode comp)
        {
            XmlAttribute attr = xmlLogic.CreateAttribute("type");
            attr.Value = "Info";
            comp.Attributes.Append(attr);

            attr = xmlLogic.CreateAttribute("value");
            attr.Value = value.ToString();
            comp.Attributes.Append(attr);
        }

        override public void busChangeValue(object newVal, GarvoTix.Component.eChangeType changeType)
        {
            Frame val = (Frame)newVal;
            value = (Byte)val.GetAsChar();
            GarvoTix.MessageManager.add("EVEServer", null, this, value, changeType);
        }
        override public void busChangeEvent(GarvoTix.Message msg)
        {
            lastChangeMessage = msg;
            Byte tval = Convert.ToByte(msg.value);
            value = tval;

            content = value.ToString();
            sendChange(value.ToString(), this, msg);
        }
    }
}
