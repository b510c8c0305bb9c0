/*
 * Binds a 32-bit color parameter on the bus to the logic graph, sending colors as unsigned 32-bit
 * values for parameterID. The physical updateValue overload also accepts a boolean as an on/off
 * switch that saves and restores the color through oldColor. updateInfo parses an XML fragment and
 * passes the root element's val attribute to the message overload of updateValue; parse errors are
 * only printed. Bus frames decoded in busChangeValue are queued on the message manager, and
 * busChangeEvent applies a message and seeds oldColor if it is still empty.
 */
using syvelin.Eden;
using System;
using System.Linq;
using System.Xml;

namespace Logic.Components.EVE
{
    public class EVEColor : EVEParameter
    {
        public override String execute(string info = null)
        {
            return "";
        }

        /// <summary>
        /// Holds the last color saved at switch-off. It stays null until a switch-off or the first
        /// bus event, and while it is null a switch-on is ignored.
        /// </summary>
        private UInt32? oldColor = null;
        public EVEColor()
        {
            sendToEditor = true;
        }

        public override int init(GarvoTix.PlugIn p)
        {
            EVEComponentType = EVEComponentTypes.EVEColor;
            plugin = p;

            this.setComponentInitVar();
            this.name = "EVEColor";
            this.setOriginalUID();

            this.addOutput("0", "0", "", "OUT1");
            return 1;
        }

        public override void inChanged(object sender, GarvoTix.PropertyChangeEventArgs ca)
        {
        }

        public override String updateInfo(String info)
        {
            XmlDocument dataToReturn = new XmlDocument();
            try
            {
                dataToReturn.LoadXml(string.Format(info));
                foreach (System.Xml.XmlElement el in dataToReturn.ChildNodes)
                {
                    String temp = el.GetAttribute("val");

                    updateValue(temp);
                }
            }
            catch (Exception e) { Console.Write(e.Message); }
            return "";
        }

        public override void updateValue(Object newValue, bool physical)
        {
            // False saves the current color and sends 0; true resends the saved color, so 0xFF8800
            // switched off then on comes back as 0xFF8800. This runs before the inibited check, so
            // a false while inhibited still overwrites oldColor.
            if (newValue is Boolean)
                {
                if (Convert.ToBoolean(newValue))
                {
                    if (oldColor == null)
                        return;
                    newValue = oldColor;
                }
                else
                {
                    oldColor = Convert.ToUInt32(this.value);
                    newValue = 0;
                }
            }
                if (this.inibited)
                    return;
                bool firstValue = this._value == null;
                if (firstValue)
                {
                    this.value = newValue.ToString().ToUpper();
                }
                // The non-short-circuit | evaluates both sides. A send happens on a changed value,
                // a physical write, sendIfEqual or the first update.
                if ((newValue.ToString().ToUpper() != value.ToString()) | physical || sendIfEqual || firstValue)
                {
                    value = newValue;
                    EVEBase.oEve.eve.SendParameterValueAsUint((uint)parameterID, Convert.ToUInt32(value), physical);
                }
                outputs[0].setValue(value);
                content = value.ToString();
        } 

        /// <summary>
        /// updateInfo and parameterChanged use this overload. It has the same compare-and-send
        /// logic without boolean switching and always sends as non-physical.
        /// </summary>
        public override void updateValue(Object newValue, GarvoTix.Message msg = null)
        {
            if (this.inibited)
                return;
            bool firstValue = this._value == null;
            if (firstValue)
            {
                this.value = newValue.ToString().ToUpper();
            }
            if (newValue.ToString().ToUpper() != value.ToString() || sendIfEqual || firstValue)
            {
                value = newValue;
                EVEBase.oEve.eve.SendParameterValueAsUint((uint)parameterID, Convert.ToUInt32(value), false);
            }
            outputs[0].setValue(value);
            content = value.ToString();
        }


        override public int parameterChanged(IFrame o)
        {
            UInt32 tval = o.GetAsUInt();
            Console.WriteLine("Color: " + tval.ToString("X8"));
            // Compares as text with the current value. An unchanged color returns 0 without
            // touching the output or the bus, and a new one returns 1.
            if (value.ToString() != tval.ToString())
            {
                value = tval;
                Console.WriteLine("Color " + uid + " " + name + " now: " + tval.ToString("X8"));
                content = value.ToString();
                outputs[0].setValue(value);
                // The value was just stored, so updateValue sees it as equal. It sends only if
                // sendIfEqual or its first-value check forces it, and refreshes output and content
                // either way.
                updateValue(this.value);
                return 1;
            }

            return 0;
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
            value = val.GetAsUInt();
            GarvoTix.MessageManager.add("EVEServer", null, this, value, changeType);
        }
        override public void busChangeEvent(GarvoTix.Message msg)
        {
            lastChangeMessage = msg;
            UInt32 tval = Convert.ToUInt32(msg.value);
            // The first bus color seeds oldColor, so a later switch-on has something to restore.
            if (oldColor == null) oldColor = tval;
            value = tval;

            content = value.ToString();
            sendChange(value.ToString(), this, msg);
        }
    }
}
