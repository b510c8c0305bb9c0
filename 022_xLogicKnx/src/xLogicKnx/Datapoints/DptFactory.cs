/*
 * Converts KNX datapoint values between their JSON form and plain .NET values, with one
 * IConvertable class per datapoint type. FromJsonToValue reads keys such as "state", "uvalue",
 * "svalue", "fvalue", "value" or "r"/"g"/"b", and FromValueToJson builds a JObject with the same
 * keys. DptFactory.Get picks a converter from the main number of a dpt id. It never returns
 * xDpt1_shutter, xDpt2, xDpt5_127, xDpt5_255 or xDptJalrovexHsb, which have to be constructed
 * directly.
 */
using Jalrovex.Converters.ColorsUtils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace xLogicKnx.Datapoints
{
    public class DptFactory
    {

        /// <summary>
        /// Only the text before the first dot counts, so "9.001" becomes "9" and gives xDpt9, while
        /// "5.001" and "5.002" both give plain, unscaled xDpt5. An unknown main number or an empty
        /// id returns null, and a null id throws in Split.
        /// </summary>
        public static IConvertable Get(string dpt_id)
        {
            IConvertable c = null;

            switch (dpt_id.Split('.')[0])
            {
                case "1":
                    c = new xDpt1();
                    break;
                case "5":
                    c = new xDpt5();
                    break;

                case "7":
                    c = new xDpt7();
                    break;

                case "8":
                    c = new xDpt8();
                    break;
                case "9":
                    c = new xDpt9();
                    break;

                case "14":
                    c = new xDpt14();
                    break;

                case "20":
                    c = new xDpt20();
                    break;

                case "232":
                    // Every "232.x" id maps to the RGB converter whatever its sub-number.
                    c = new xDpt232_600();
                    break;
            }



            return c;
        }
    }

    public class xDpt14 : IConvertable
    {
        public object FromJsonToValue(JObject val)
        {
            // float.Parse uses the current culture, so the decimal separator the thread culture
            // expects decides whether "21.5" parses; a missing "fvalue" key throws.
            return float.Parse(val["fvalue"].ToString());
        }

        public JObject FromValueToJson(object val)
        {
            return new JObject(new JProperty("fvalue", float.Parse(val.ToString())));
        }
    }

    /// <summary>
    /// Turns a shutter command code of 1 (up), 2 (stop) or 3 (down) into a one-bit state. By
    /// default up gives 0 and down gives 1; KnxInvertUpDown swaps them.
    /// </summary>
    public class xDpt1_shutter : IConvertable
    {
        public bool KnxInvertUpDown = false;

        public xDpt1_shutter(bool KnxInvertUpDown = false)
        {
            this.KnxInvertUpDown = KnxInvertUpDown;
        }

        public object FromJsonToValue( JObject value)
        {
            // Returns the raw state as an int; the up/down inversion is not undone when reading.
            return Convert.ToInt32(value["state"]);
        }

        public JObject FromValueToJson(object val)
        {
            switch (Convert.ToInt32(val))
            {
                case 1: //up
                    if(KnxInvertUpDown) return new JObject(new JProperty("state", 1));
                    else return new JObject(new JProperty("state", 0));
                case 2: //stop
                    // Stop always writes state 0, the same value as up when not inverted. Any code
                    // other than 1, 2 or 3 returns null.
                    return new JObject(new JProperty("state", 0));
                case 3: //down
                    if (KnxInvertUpDown) return new JObject(new JProperty("state", 0));
                    else return new JObject(new JProperty("state", 1));
                default:
                    return null;
            }
        }
    }

    public class xDpt2 : IConvertable
    {
        public object FromJsonToValue(JObject value)
        {
            // The state is written as a boolean but read back as an int, so a JSON true comes back
            // as 1.
            return Convert.ToInt32(value["state"]);
        }

        public JObject FromValueToJson(object val)
        {
            return new JObject(new JProperty("state", System.Convert.ToBoolean(val)));
        }
    }

    public class xDpt20 : IConvertable
    {
        public object FromJsonToValue(JObject val)
        {
            if (val == null) return null;
            // A single byte; a value outside 0 to 255 throws an OverflowException on write.
            return Convert.ToByte(val["value"]);
        }

        public JObject FromValueToJson(object val)
        {
            return new JObject(
                new JProperty("value", Convert.ToByte(val))
            );
        }
    }

    public class xDpt232_600 : IConvertable
    {
        /// <summary>
        /// Packs the three channels into one standard 0xRRGGBB int before converting it. For
        /// example, r 0x12, g 0x34 and b 0x56 give 0x123456. Any channel outside 0 to 255 throws in
        /// Convert.ToByte.
        /// </summary>
        public object FromJsonToValue(JObject val)
        {
            int rgb = 0;
            byte r = 0;
            byte g = 0;
            byte b = 0;

            r = Convert.ToByte(val["r"]);
            g = Convert.ToByte(val["g"]);
            b = Convert.ToByte(val["b"]);

            rgb |= r;
            rgb = rgb << 8;
            rgb |= g;
            rgb = rgb << 8;
            rgb |= b;

            return JalrovexColorUtils.StandardRgbToJalrovexRgb(rgb);

        }

        public JObject FromValueToJson(object val)
        {
            JObject j = new JObject();
            // val is read as an unsigned 32-bit number, so a negative value throws before the
            // channels are split out.
            j.Add(new JProperty("r", JalrovexColorUtils.getRed(Convert.ToUInt32(val))));
            j.Add(new JProperty("g", JalrovexColorUtils.getGreen(Convert.ToUInt32(val))));
            j.Add(new JProperty("b", JalrovexColorUtils.getBlue(Convert.ToUInt32(val))));

            return j;
        }
    }

    /// <summary>
    /// Maps a percentage onto a raw byte where 127 means 100, then clamps the byte between min and
    /// max.
    /// </summary>
    public class xDpt5_127 : xDpt5
    {
        public byte max { get; private set; }
        public byte min { get; private set; }

        public xDpt5_127(byte min = 0, byte max = 127) {
            this.min = min;
            this.max = max;
        }

        public override void SetMax(byte max)
        {
            this.max = max;
        }

        public override void SetMin(byte min)
        {
            this.min = min;
        }

        public override object FromJsonToValue(JObject value)
        {
            // Raw 64 gives 64/127 ≈ 0.504, which is 50.39 and rounds to 50; raw 127 gives 100.
            double val = Convert.ToDouble(value["uvalue"]) / 127;
            return Convert.ToInt32(val * 100.0);
        }

        public override JObject FromValueToJson(object val)
        {

            // 50 percent gives 63.5, which Convert.ToByte rounds to even, so 64. A percentage high
            // enough to pass 255.5 throws here before clamping is reached.
            double knx = Convert.ToDouble(val) / 100.0;
            byte l = Convert.ToByte(knx * 127.0);

            // Clamping only limits the raw byte; the defaults 0 and 127 keep it within the 0–127
            // scale unless SetMin or SetMax widen them.
            if (l < min) l = min;
            if (l > max) l = max;

            return new JObject(new JProperty("uvalue", l));
        }
    }

    /// <summary>
    /// Same mapping as xDpt5_127, but 255 means 100 percent.
    /// </summary>
    public class xDpt5_255 : xDpt5
    {

        public byte max { get; private set; }
        public byte min { get; private set; } = 0;


        public xDpt5_255(byte min = 0, byte max = 255)
        {
            this.min = min;
            this.max = max;
            
        }

        public override void SetMax(byte max)
        {
            this.max = max;
        }

        public override void SetMin(byte min)
        {
            this.min = min;
        }

        public override object FromJsonToValue(JObject value)
        {
            // Raw 128 gives 128/255 ≈ 0.502, which is 50.2 and rounds to 50.
            double val = Convert.ToDouble(value["uvalue"]) / 255;
            return Convert.ToInt32(val * 100.0);
        }

        public override JObject FromValueToJson(object val)
        {
            // 50 percent gives 127.5, which rounds to even, so 128. Anything above about 100.2
            // percent passes 255.5 and throws before clamping.
            double knx = Convert.ToDouble(val) / 100.0;
            byte l = Convert.ToByte(knx * 255.0);

            if (l < this.min) l = this.min;
            if (l > max) l = max;

            return new JObject(new JProperty("uvalue", l));
        }
    }

    /// <summary>
    /// Single-bit switch value; null JSON reads as null, and any other state reads as an int.
    /// </summary>
    public class xDpt1 : IConvertable
    {
        public object FromJsonToValue(JObject value)
        {
            if (value == null) return null;
            return Convert.ToInt32(value["state"]);
        }

        public JObject FromValueToJson(object val)
        {
            // "true" or "false" in any letter case is written as a JSON boolean; anything else has
            // to convert to an int, so 1 gives 1 while "on" throws a FormatException. A null val
            // throws on ToString.
            if(val.ToString().ToUpper() == "TRUE" || val.ToString().ToUpper() == "FALSE")
            return new JObject(
                new JProperty("state", System.Convert.ToBoolean(val))
            );
            else return new JObject(
                new JProperty("state", System.Convert.ToInt32(val))
            );
        }
    }

    public class xDpt7 : IConvertable
    {
        public object FromJsonToValue(JObject val)
        {
            if (val == null) return null;
            // Unsigned 16-bit value, 0 to 65535; anything outside that range throws.
            return Convert.ToUInt16(val["uvalue"]);
        }

        public JObject FromValueToJson(object val)
        {
          
            return new JObject(
                new JProperty("uvalue", Convert.ToUInt16(val))
            );
        }
    }

    public class xDpt8 : IConvertable
    {
        public object FromJsonToValue(JObject val)
        {
            if (val == null) return null;
            // Signed 16-bit value, -32768 to 32767; anything outside that range throws.
            return Convert.ToInt16(val["svalue"]);
        }

        public JObject FromValueToJson(object val)
        {
            return new JObject(
                new JProperty("svalue", Convert.ToInt16(val))
            );
        }
    }

    public class xDpt9: IConvertable
    {
        /// <summary>
        /// Null goes to null in both directions; otherwise "fvalue" is parsed with the current
        /// culture, like xDpt14.
        /// </summary>
        public object FromJsonToValue(JObject value)
        {
            if (value == null)
            {
                return null;
            }
            return Single.Parse(value["fvalue"].ToString());
        }

        public JObject FromValueToJson(object val)
        {
            if(val == null) return null;

            return new JObject(new JProperty[]
            {
                new JProperty("fvalue", Single.Parse(val.ToString()))
            });
        }
    }

    /// <summary>
    /// Packs r, g and b into 0xRRGGBB like xDpt232_600, but converts the result to HSB instead.
    /// </summary>
    public class xDptJalrovexHsb: IConvertable
    {
        public object FromJsonToValue(JObject val)
        {

            int rgb = 0;
            byte r = 0;
            byte g = 0;
            byte b = 0;

            r = Convert.ToByte(val["r"]);
            g = Convert.ToByte(val["g"]);
            b = Convert.ToByte(val["b"]);

            rgb |= r;
            rgb = rgb << 8;
            rgb |= g;
            rgb = rgb << 8;
            rgb |= b;

            return JalrovexColorUtils.StandardRgbToHsb(rgb);
        }

        public JObject FromValueToJson(object val)
        {
            JObject j = new JObject();
            int i = JalrovexColorUtils.HsbToStandardRgb(Convert.ToUInt32(val));
            // On the way back the HSB value is first turned into standard RGB and then into
            // Jalrovex RGB, and only then split into channels.
            i = JalrovexColorUtils.StandardRgbToJalrovexRgb(i);
            j.Add(new JProperty("r", JalrovexColorUtils.getRed(Convert.ToUInt32(i))));
            j.Add(new JProperty("g", JalrovexColorUtils.getGreen(Convert.ToUInt32(i))));
            j.Add(new JProperty("b", JalrovexColorUtils.getBlue(Convert.ToUInt32(i))));

            return j;
        }
    }

    /// <summary>
    /// Raw unsigned value under "uvalue", with no scaling; SetMin and SetMax do nothing here and
    /// only take effect in the scaled subclasses. DptFactory.Get returns this class for every "5.x"
    /// id.
    /// </summary>
    public class xDpt5 : IConvertable
    {
        public virtual object FromJsonToValue(JObject value)
        {
            return Convert.ToUInt16(value["uvalue"]);
        }

        public virtual JObject FromValueToJson(object val)
        {

            return new JObject(
                new JProperty("uvalue", Convert.ToUInt16(val))
            );
        }

        public virtual void SetMin(byte min)
        {
        }

        public virtual void SetMax(byte max)
        {
        }
    }
}
