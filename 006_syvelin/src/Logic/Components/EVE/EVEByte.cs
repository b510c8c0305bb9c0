/*
 * Binds one byte-valued bus parameter to the logic graph. Logic-side writes arrive in updateValue,
 * which uppercases the value, sends it as a byte for parameterID and refreshes output and content.
 * Bus frames enter busChangeValue, which decodes a byte and queues it on the message manager.
 * busChangeEvent applies a queued message and calls sendChange.
 */
using syvelin.Eden;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Logic.Components.EVE
{
    public class EVEByte : EVEParameter
    {
        /// <summary>
        /// Each entry pairs a value string with its description text.
        /// </summary>
        public List<desc_value> combo_values = new List<desc_value>();
        public class desc_value
        {
            public string value;
            public string description;
        }

        public override String execute(string info = null)
        {
            value = (string)inputs[0].getValue();
            outputs[0].setValue(value);
            return "";
        }

        public EVEByte()
        {
            sendToEditor = true;  
        }

        public override Boolean getValueAsBoolean()
        {
            // The test compares text, so only exactly 0 is false; 00, empty text or FALSE all
            // count as true.
            if(value.ToString() == "0")
                return false;
            return true;
        }

        public override int init(GarvoTix.PlugIn p)
        {
            EVEComponentType = EVEComponentTypes.EVEByte;
            plugin = p;

            this.setComponentInitVar();
            name = "EVEByte";
            this.setOriginalUID();
            this.addInput("0", "0", "bool", "IN1");

            this.addOutput("0", "0", "string", "OUT1");
            this.addOutput("0", "0", "int", "OUT2");
            return 1;
        }

        public override void inChanged(object sender, GarvoTix.PropertyChangeEventArgs ca)
        {
        }

        public override void updateValue(object newValue, bool physical)
        {
            if (this.inibited)
                return;
            bool firstValue = this._value == null;
            if (firstValue)
            {
                this.value = newValue.ToString().ToUpper();
            }
            // A send happens on a physical write, on changed uppercased text, when sendIfEqual is
            // set, or on the first update. For example, current 5 and new 5 with physical false
            // and sendIfEqual false only refreshes the output.
            if ((physical || (newValue.ToString().ToUpper() != value.ToString())) || sendIfEqual || firstValue)
            {
                this.value = newValue.ToString().ToUpper();
                // Convert.ToByte parses the stored uppercased text, so 255 sends 255 while 256 or
                // non-numeric text throws. physical is passed through unchanged.
                EVEBase.oEve.eve.SendParameterValueAsByte((uint)parameterID, Convert.ToByte(value), physical);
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
            // we handle only read and update parameter
            try
            {
                // With virtualFeedback set, only READ and UPDATE changes are queued and other
                // change types return early. Without it, every change type is queued.
                if (virtualFeedback)
                {
                    if ((changeType != GarvoTix.Component.eChangeType.READ) && (changeType != GarvoTix.Component.eChangeType.UPDATE))
                    {
                        return;
                    }
                }
                Frame val = (Frame)newVal;
                value = (Byte)val.GetAsChar();
                GarvoTix.MessageManager.add("EVEServer", null, this, value, changeType);
            }
            catch (Exception)
            {
                // A failure in the cast, the decode or the queueing lands here after only a
                // console line. If the failure is in queueing, value has already been overwritten.
                Console.WriteLine("ciao");
            }
        }
        override public void busChangeEvent(GarvoTix.Message msg)
        {
            lastChangeMessage = msg;
            try
            {
                // A message value that Convert.ToByte cannot turn into 0-255 throws into the empty
                // catch. value, content and sendChange are then skipped, but lastChangeMessage is
                // already stored.
                Byte tval = Convert.ToByte(msg.value);
                value = tval;

                content = value.ToString();
                sendChange(value.ToString(), this, msg);
            }
            catch (Exception)
            {

            }
        }
    }
}
