using System;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using GarvoTix;
using syvelin.Eden;

namespace Logic.Components.EVE
{
    /// <summary>
    /// Block for the weekly-schedule status parameter.
    /// </summary>
    public class EVEThermoChronoWeek : EVEParameter
    {
        /// <summary>
        /// execute this method must be overridden to perfom the component 
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public override string execute(string info = null)
        {

            value = (string)inputs[0].getValue();
            outputs[0].setValue(value);


            return "";
        }


        #region Conversions

        public EVEThermoChronoWeek()
        {
            sendToEditor = true;
        }

        #endregion Conversions

        public override int init(PlugIn p)
        {
            EVEComponentType = EVEComponentTypes.EVEThermoChronoWeek;
            this.plugin = p;
            setComponentInitVar();
            this.name = "EVEThermoCronoWeek";
            setOriginalUID();
            addInput("0", "0", "bool", "IN1", "");
            addOutput("0", "0", "string", "OUT1", "");
            addOutput("0", "0", "int", "OUT2", "");
            return 1;
        }

        public override void
    inChanged(object sender, PropertyChangeEventArgs ca)
        {

        }

        //to know if a value was updated by the canvas or from the EVEServer
        public override void updateValue(object newValue, bool physical)
        {
            if (inibited == true) return;
            if (this._value == null)
            {
                value = newValue.ToString().ToUpper();
            }
            // Unlike the other blocks, a physical flag does not force a send here, and the value
            // always goes out as non-physical.
            if ((newValue.ToString().ToUpper() != this.value.ToString()) || sendIfEqual == true)
            {
                // The parameter is BinaryData: the mode goes out as the first byte of the week it
                // holds. Convert.ToByte fails for text that is not a number from 0 to 255.
                byte[] week = this.value is byte[] ? (byte[])((byte[])this.value).Clone() : new byte[1];
                value = newValue;
                week[0] = Convert.ToByte(value);
                EVEBase.oEve.eve.SendParameterValueAsArray((uint)parameterID, week, false);
            }

            outputs[0].setValue(this.value);
            content = this.value.ToString();
        }

        /// <summary>
        /// Dereferences msg, so the default of null throws.
        /// </summary>
        public override void updateValue(object newValue, Message msg = null)
        {
            if (msg.changeType == Component.eChangeType.physical) updateValue(newValue, true);
            else updateValue(newValue, false);
        }

        /// <summary>
        /// Reads the first byte of the week that busChangeValue stores, or the single mode that
        /// parameterChanged or updateValue stores.
        /// </summary>
        public bool getAutomaticStatus()
        {
            byte[] data = this.value as byte[] ?? new byte[] { Convert.ToByte(this.value) };

            if (data[0] == 1) return true;
            else return false;
        }

        //triggered when component is changed from EVE Server with a parameter update
        public override int parameterChanged(IFrame o)
        {
            byte data = (byte)o.GetAsChar();
            value = data;
            content = this.value.ToString();
            outputs[0].setValue(this.value);
            return 1;
        }


        public override void specific(XmlDocument xmlLogic, XmlNode comp)
        {
            //general type for blockly
            XmlAttribute attr;

            attr = xmlLogic.CreateAttribute("type");
            attr.Value = "Info";
            comp.Attributes.Append(attr);
            attr = xmlLogic.CreateAttribute("value");
            attr.Value = (value is byte[] ? ((byte[])value)[0] : value).ToString();
            comp.Attributes.Append(attr);
        }

//triggered when component is changed from EVE Server with a parameter update
        public override void busChangeValue(object newVal, Component.eChangeType changeType)
        {

            syvelin.Eden.Frame @var = (syvelin.Eden.Frame)newVal;

            // Keeps the whole frame payload as a byte array; getAutomaticStatus reads its first
            // byte.
            value = @var.GetDataAsByteArray();
            MessageManager.add("EVEServer", null, this, value, changeType);
        }

//triggered when component is changed on canvas select "change" for send the n value to their linked end components
        public override void busChangeEvent(Message msg)
        {
            
                lastChangeMessage = msg;
                value = msg.value;
            // A week from busChangeValue is a byte array: its text is the mode, its first byte.
            content = (this.value is byte[] ? ((byte[])this.value)[0] : this.value).ToString();
            sendChange(content, this, msg);

        }

    }
}
