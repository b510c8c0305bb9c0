using System;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using System.Threading;
using GarvoTix;
using syvelin.Eden;

namespace Logic.Components.EVE
{
    /// <summary>
    /// Temperature reading block, sent to the machine as a float.
    /// </summary>
    public class EVEThermo : EVEParameter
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

        public override void sendPhysicalFeedback()
        {
            // Converted from whatever type the value is held as (string, int or double).
            float dataToSend = Convert.ToSingle(this.value, System.Globalization.CultureInfo.InvariantCulture);

            EVEBase.oEve.eve.SendParameterValueAsFloat((uint)parameterID, dataToSend, true);
        }

        

        #region Conversions

        public EVEThermo()
        {
            sendToEditor = true;
        }

        #endregion Conversions

        public override int init(PlugIn p)
        {
            EVEComponentType = EVEComponentTypes.EVEThermo;
            this.plugin = p;
            setComponentInitVar();
            this.name = "EVEThermo";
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
        public override void updateValue(object newVal, bool physical)
        {
            if (inibited == true) return;
            bool firstValue = this._value == null;
            if (firstValue)
            {
                value = newVal.ToString().ToUpper();
            }
            // Only a change that still shows at one decimal is sent unless the change is physical or
            // no value was stored yet: for example 21.04 after 21.0 gives "21.0" both times.
            if ((((newVal.ToString().ToUpper() != this.value.ToString()) || sendIfEqual == true) || physical == true || firstValue))
            {
             
                // Replaces the thread culture with one that uses '.' as the decimal separator, so
                // later parsing and formatting on this thread also use it.
                System.Globalization.CultureInfo culture = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
                culture.NumberFormat.NumberDecimalSeparator = ".";



                // Accepts a comma separator, as in "21,5", by turning it into "21.5" before
                // parsing.
                newVal = newVal.ToString().Replace(",", ".");
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;

                double newValNoDecimals_dbl = Convert.ToDouble(newVal);
                string newValNoDecimals = newValNoDecimals_dbl.ToString("F1");
                string oldValNoDecimals = (Convert.ToDouble(this.value.ToString())).ToString("F1");

                if ((newValNoDecimals != oldValNoDecimals) || physical == true || firstValue)
                {
                    value = newVal;
                    
                    EVEBase.oEve.eve.SendParameterValueAsFloat((uint)parameterID, (float)newValNoDecimals_dbl, physical);
                }

            }
            outputs[0].setValue(value);
        }

        //triggered when component is changed from EVE Server with a parameter update
        public override int parameterChanged(IFrame o)
        {
            // The reading is stored unscaled, as busChangeValue stores it.
            float dataf = o.GetAsFloat();
            double data = Convert.ToDouble(dataf);
            value = data;
            outputs[0].setValue(value);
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
            attr.Value = value.ToString();
            comp.Attributes.Append(attr);
        }

        /// <summary>
        /// This method is called from the EVE Server when the value of the Control model Temperature is changed
        /// </summary>
        /// <param name="newVal"></param>
        /// <param name="changeType"></param>
        public override void busChangeValue(object newVal, Component.eChangeType changeType)
        {

            Frame @var = (Frame)newVal;

            float temp = @var.GetAsFloat();
            double number = Convert.ToDouble(temp);

            value = number;

            // A temp parameter in EVE server is modified !
            MessageManager.add("EVEServer", null, this, value, changeType);


        }

        /// <summary>
        /// A value must be modified in the Logic view
        /// </summary>
        /// <param name="msg"></param>
        public override void busChangeEvent(Message msg)
        {
            lastChangeMessage = msg;
            string newValue = msg.value.ToString();

            try
            {
                value = newValue;
                content = this.value.ToString();
                sendChange(this.value.ToString(), this, msg);
            }
            catch (Exception)
            {
                Console.WriteLine(1);
            }
        }
    }
}
