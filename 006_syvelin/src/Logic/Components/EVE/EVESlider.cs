/*
 * Maps a slider parameter between its real range, given by min and max from the component's JSON
 * custom data, and the normalized 0 to 1 float the EVE server uses. Outgoing values enter
 * updateValue as real numbers, from setPercent, the message overload or direct calls, are filtered
 * by a dead band of one 255th of the range, and are sent normalized. Incoming frames carry the
 * normalized float, which busChangeValue scales back to a real value before queueing, and
 * busChangeEvent then publishes. parseCustomData must have set min and max before any of this
 * scaling means anything.
 */
using syvelin.Eden;
using GarvoTix;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;

namespace Logic.Components.EVE
{
    public class EVESlider : EVEParameter
    {
        /// <summary>
        /// Bounds of the real range, filled from the "min" and "max" keys of the custom data; max
        /// must differ from min or the scaling divides by zero.
        /// </summary>
        public double min;
        public double max;
        public double step;
        public string suffix;
        public int digits;

        /// <summary>
        /// Holds the raw normalized float of the last incoming frame, not a 0 to 100 figure.
        /// </summary>
        public float percentValue;

        public override string execute(string info = null)
        {
            outputs[0].setValue(value);

            return "";
        }

        public EVESlider()
        {
            sendToEditor = true;

        }

        public override int init(PlugIn p)
        {
            EVEComponentType = EVEComponentTypes.EVESlider;
            plugin = p;
            setComponentInitVar();
            name = "EVESlider";
            setOriginalUID();
            // The only port is a single output; there are no inputs.
            addOutput("0", "0", "int", "OUT1", "");
            return 1;
        }

        public void setPercent(int perc, bool physical = false)
        {
            // The percent is clamped to 0..100 and mapped linearly, e.g. 25 in a 10..30 range
            // gives 25 * 0.2 + 10 = 15.
            double factor = ((max - min) / 100);
            if (perc < 0) perc = 0;
            if (perc > 100) perc = 100;

            updateValue(perc * factor + min, physical);
        }

        public int getValueAsPercent()
        {
            try
            {
                double val = ((getValueAsDouble() - min) / (max - min) * 100);
                // Inverse of setPercent, e.g. 15 in 10..30 gives 25; Convert.ToInt16 rounds halves
                // to the even number.
                return Convert.ToInt16(val);
            }
            catch (Exception e)
            {
                if (e.InnerException is ArgumentNullException)
                {
                    throw new ValueNotReady("ValueNotReady", e, this);
                }
                else
                {
                    throw e;
                }
            }
        }

        public override float getValueAsFloat()
        {
            try
            {
                string val = "0";
                float real;
                // Text after the first space is dropped, e.g. "21.5 °C" parses as 21.5; a leading
                // space makes IndexOf return 0, so the whole string is parsed.
                if (value.ToString().IndexOf(" ") > 0)
                {
                    val = value.ToString().Substring(0, value.ToString().IndexOf(" "));
                    real = float.Parse(val, CultureInfo.InvariantCulture);
                }
                else
                {
                    val = value.ToString();
                    real = float.Parse(val, CultureInfo.InvariantCulture);
                }
                return real;
            }
            catch (Exception e)
            {
                if (e.InnerException is ArgumentNullException)
                {
                    throw new ValueNotReady("ValueNotReady", e, this);
                }
                else
                {
                    throw e;
                }
            }
        }

        public override string setOriginalUID()
        {
            // The UID is company, plugin name and component name joined with dots.
            string uid = company + "." + plugin.name + "." + name;
            originalUID = uid;
            return uid;
        }

        public override void inChanged(object sender, PropertyChangeEventArgs ca)
        {

        }

        public override double getValueAsDouble()
        {
            try
            {
                double real;
                string val = value.ToString();
                // Commas become dots first, so "21,5" reads as 21.5; text that still fails to
                // parse yields 0, because the TryParse result is not checked.
                val = val.Replace(",", ".");

                double.TryParse(val, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out real);
                return real;
            }
            catch (Exception e)
            {
                if (e.InnerException is ArgumentNullException)
                {
                    throw e;
                }
                else
                {
                    // A null value throws NullReferenceException, which has no inner exception and
                    // so ends up here as ValueNotReady.
                    throw new ValueNotReady("ValueNotReady", e, this);
                }
            }
        }

        public override void updateValue(object newValue, GarvoTix.Message msg)
        {
            // Only the physical change type is forwarded as physical; every other type is sent as
            // non-physical.
            if (msg.changeType == GarvoTix.Component.eChangeType.physical)
            {
                updateValue(newValue, true);
                return;
            }
            else
            {
                updateValue(newValue, false);
                return;
            }
        }

        public double fromNormalizedToRealValue(double normalized)
        {
            // e.g. 0.5 in a 10..30 range gives 20; fromRealToNormalizedValue is the inverse.
            return (((normalized) * (max - min)) + min);
        }

        public double fromRealToNormalizedValue(double real)
        {
            return ((real - min) / (max - min));
        }

        public override void updateValue(object newVal, bool physical)
        {
            if (inibited)
            {
                return;
            }

            // Dead band of one 255th of the range, e.g. 1.0 for 0..255, below which a new value
            // counts as unchanged.
            double range = (max - min) / 255;
            float val = 0;
            double newval = Convert.ToDouble(newVal, CultureInfo.InvariantCulture);
            double valuesend = -100000;
            try
            {
                // If the current value cannot be read, the fallback of -100000 stays, so nearly
                // any new value falls outside the dead band.
                valuesend = getValueAsDouble();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            // Physical changes and sendIfEqual bypass the dead band; otherwise the new value must
            // move beyond it, e.g. 100.5 against a stored 100 with band 1 is not sent.
            if (physical || (newval > (valuesend + range)) || (newval < (valuesend - range)) || sendIfEqual)
            {
                double normalized = ((newval - min) / (max - min));
                val = Convert.ToSingle(normalized);
                // The server always receives the normalized value, e.g. 20 in 10..30 goes out as
                // 0.5.
                EVEBase.oEve.eve.SendParameterValueAsFloat((uint)parameterID, val, physical);
            }
        }

        public override void updateValue(object newValue, GarvoTix.Component comp, bool physical, long msDelay = 0, long msStayTime = 0, bool? valueAfterStayTime = default(bool?))
        {
            // The delay is kept, but the stay time and the value after it are replaced by 0 and
            // null.
            base.updateValue(newValue, comp, physical, msDelay, (long)0, default(bool?));
        }

        public override void specific(XmlDocument xmlLogic, XmlNode comp)
        {
            XmlAttribute attr = xmlLogic.CreateAttribute("type");
            // The slider writes type "Info" and a "value" attribute, where the other EVE
            // parameters write "info" for both.
            attr.Value = "Info";
            comp.Attributes.Append(attr);

            attr = xmlLogic.CreateAttribute("value");
            attr.Value = value.ToString();
            comp.Attributes.Append(attr);

        }


        public override void busChangeValue(object newVal, GarvoTix.Component.eChangeType changeType)
        {
            syvelin.Eden.Frame fr = (syvelin.Eden.Frame)newVal;
            // The frame's normalized float is scaled to the real range before queueing, e.g. 0.25
            // in 10..30 is stored as 15.
            double val = ((fr.GetAsFloat()) * (max - min)) + min;
            percentValue = fr.GetAsFloat();
            value = val;
            MessageManager.add("EVEServer", null, this, value, changeType);
        }


        public override void busChangeEvent(GarvoTix.Message msg)
        {
                    lastChangeMessage = msg;

                    // The message value is not read; the value already set by busChangeValue is
                    // what gets recorded and sent on.
                    content = value.ToString();
                    previousValue = value;
                    sendChange(value.ToString(), this, msg);
                
        }

        public override void parseCustomData()
        {
            base.parseCustomData();

            try
            {
                // customData is expected to be a JSON object with max, min, step, suffix and
                // digits.
                dynamic content1 = JsonConvert.DeserializeObject<object>(customData);

                if (content1 != null)
                {
                    string MAX;
                    string MIN;
                    string STEP;
                    string SUFFIX;
                    string DIGITS;

                    MAX= (string)content1["max"];
                    MIN = (string)content1["min"];
                    STEP = (string)content1["step"];
                    SUFFIX = (string)content1["suffix"];
                    DIGITS = (string)content1["digits"];
                    // Missing or unparsable keys leave 0 in the field, e.g. custom data without
                    // "max" gives max = 0.
                    double.TryParse(MIN, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out min);
                    double.TryParse(MAX, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out max);
                    double.TryParse(STEP, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out step);
                    int.TryParse(DIGITS, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out digits);
                    suffix = SUFFIX;
                }

            }
            catch
            {

            }
        }

        
    }
}
