/*
 * Describes how each EVE parameter type maps onto KNX group addresses and datapoint type ids.
 * KnxProprietiesFactory.Get picks a properties class by the parameter's runtime type, fills it
 * from a JSON object through Newtonsoft, and attaches the converter later used to turn bus values
 * into parameter values. Each properties class reports its write and read addresses and its DPT
 * id, and ToJson turns its addresses into entry objects marked W or R. The DPT id is derived from
 * a functional block, a color mode or a shutter command number, and the factory often calls GetDpt
 * to choose the converter, so the JSON fields must be filled before that call.
 */
using System;
using System.Collections.Generic;
using Logic.Components;
using Logic.Components.EVE;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Jalrovex.Converters.ColorsUtils;
using GarvoTix;
using Newtonsoft.Json.Schema;
using Utils.Combo;
using xLogicKnx.Datapoints;

namespace xLogicKnx.Knx2Parameters
{
    /// <summary>
    /// Shared base for the properties classes; Convertable is assigned by KnxProprietiesFactory.Get
    /// after the JSON has been applied.
    /// </summary>
    public abstract class KnxProprietiesBase
    {
        [JsonProperty("knx/virtual-feedback")]
        public bool KnxVirtualFeedback { get; set; }
        [JsonProperty("knx/read-init")]
        public bool KnxReadInit { get; set; }
        public IConvertable Convertable { get; set; }
        
        /// <summary>
        /// The optional value lets a subclass choose among several addresses or types; the shutter
        /// reads it as a command number, while the byte, info and RGB classes ignore it.
        /// </summary>
        public abstract string GetWriteAddress(object value = null);
        public abstract string GetReadAddress(object value = null);
        public abstract string GetDpt(object value = null);
        /// <summary>
        /// Builds the entry objects for the configured addresses, each carrying address,
        /// onstartread, validity, dpt_id and mode.
        /// </summary>
        public abstract List<JObject> ToJson();

    }

    /// <summary>
    /// Byte-sized parameter with one write and one feedback address; the functional block string
    /// decides the DPT and defaults to "6".
    /// </summary>
    public class KnxProprietiesByte : KnxProprietiesBase
    {
        [JsonProperty("knx/write-address")] public string KnxWriteAddress { get; set; }
        [JsonProperty("knx/feedback-address")] public string KnxFeedbackAddress { get; set; }
        //1 bit
        [JsonProperty("knx/functional-block")] public string KnxFunctionalBlock { get; set; } = "6";

        /// <summary>
        /// Maps the functional block to a DPT id, e.g. block "16" gives "7.001"; an unknown block
        /// yields an empty string, which the factory still hands to DptFactory.Get.
        /// </summary>
        public override string GetDpt(object value = null)
        {
            var dpt = "";
            switch (this.KnxFunctionalBlock)
            {
                case "6":
                    dpt = "1.001";
                    break;
                case "8": //Encoded range byte 0-255
                    dpt = "5.002";
                    break;
                case "16":
                    dpt = "7.001";
                    break;
                case "F16":
                    dpt = "9.001";
                    break;
                case "F20":
                    dpt = "20.001";
                    break;
                default:
                    break;
            }

            return dpt;
        }

        public override string GetReadAddress(object value = null)
        {
            return KnxFeedbackAddress;
        }

        public override string GetWriteAddress(object value = null)
        {
            return KnxWriteAddress;
        }

        /// <summary>
        /// Write entry first, then feedback entry; an address that is null or empty adds nothing,
        /// so the list holds zero to two entries, both with the same DPT.
        /// </summary>
        public override List<JObject> ToJson()
        {
            var list = new List<JObject>();
            if (KnxWriteAddress != null && KnxWriteAddress != "")
            {
                list.Add(new JObject(new JProperty("address", this.KnxWriteAddress),
                    new JProperty("onstartread", this.KnxReadInit),
                    new JProperty("validity", 3000),
                    new JProperty("dpt_id", this.GetDpt()),
                    new JProperty("mode", "W")));
            }
            if (KnxFeedbackAddress != null && KnxFeedbackAddress != "")
            {
                list.Add(new JObject(new JProperty("address", this.KnxFeedbackAddress),
                    new JProperty("onstartread", this.KnxReadInit),
                    new JProperty("validity", 3000),
                    new JProperty("dpt_id", this.GetDpt()),
                    new JProperty("mode", "R")));
            }
            return list;
        }
    }


    public class KnxProprietiesFactory
    {
        /// <summary>
        /// Returns null when either argument is null or the parameter's type has no case; cases are
        /// tried top to bottom and the first matching type wins.
        /// </summary>
        public static KnxProprietiesBase Get(EVEParameter param, JObject ob)
        {
            if (param == null || ob == null)
            {
                return null;
            }
            switch (param)
            {
                case EVESwitch eveSwitch:
                {
                    // EVESwitch and EVESwitchRelease share the same properties class and the same
                    // converter type.
                    var obj = ob.ToObject<KnxProprietiesSwitch>();
                    obj.Convertable = new xDpt1();
                    return obj;
                }
                case EVESwitchRelease eveSwitchR:
                {
                    var obj = ob.ToObject<KnxProprietiesSwitch>();
                    obj.Convertable = new xDpt1();
                    return obj;
                }
                case EVESlider eveSlider:
                {
                    var obj = ob.ToObject<KnxProprietiesSlider>();
                    // Range 0 gives a converter bounded 0 to 127 and range 1 one bounded 0 to 255;
                    // any other range leaves Convertable null.
                    if (obj.KnxRange == 0)
                        obj.Convertable = new xDpt5_127(0,127);
                    if(obj.KnxRange == 1)
                        obj.Convertable = new xDpt5_255(0,255);
                    return obj;
                }
                case EVEShutter eveShutter:
                {
                    var obj = ob.ToObject<KnxProprietiesShutter>();
                    // The converter receives the invert flag read from the same JSON, which is why
                    // deserialization has to come first.
                    obj.Convertable = new xDpt1_shutter(obj.KnxInvertUpDown);
                    return obj;
                }
                case EVEThermo eveThermo:
                {
                    var obj = ob.ToObject<KnxProprietiesThermo>();
                    obj.Convertable = new xDpt9();
                    return obj;
                }
                case EVEInfo eveInfo:
                {
                    var obj = ob.ToObject<KnxProprietiesInfo>();
                    // The converter comes straight from the knx/DPT string in the JSON.
                    obj.Convertable = DptFactory.Get(obj.GetDpt());
                    return obj;
                }
                case EVEByte eveCombo:
                {
                        var obj = ob.ToObject<KnxProprietiesByte>();
                        obj.Convertable = DptFactory.Get(obj.GetDpt());
                        return obj;
                }
                case EVEColor eveColor:
                {
                    var obj = ob.ToObject<KnxProprietiesRGB>();
                    // The HSB converter is used only when the color mode is 1 and the "hsb" custom
                    // parameter converts to true; otherwise DptFactory gets the mode's DPT,
                    // "5.002" for mode 0 and "232.600" for mode 1.
                    if(obj.KnxColorMode == 1 && Convert.ToBoolean(param.getCustomParameter("hsb")))
                        obj.Convertable = new xDptJalrovexHsb();
                    else
                        obj.Convertable = DptFactory.Get(obj.GetDpt());
                    return obj;
                }
                case EVETuner eveTuner:
                {
                    var obj = ob.ToObject<KnxProprietiesTuner>();
                    obj.Convertable = DptFactory.Get(obj.GetDpt());
                    return obj;
                }
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Read-only parameter: it has a feedback address only, and its DPT is taken exactly as written
    /// in knx/DPT.
    /// </summary>
    public class KnxProprietiesInfo : KnxProprietiesBase
    {
        [JsonProperty("knx/feedback-address")] public string KnxFeedbackAddress { get; set; }

        [JsonProperty("knx/raw-value")] public bool KnxRawValue { get; set; } = false;
        [JsonProperty("knx/raw-multiplier")] public string KnxRawMultiplier { get; set; }
        [JsonProperty("knx/raw-digits")] public string KnxRawDigits { get; set; }
        [JsonProperty("knx/read-init")] public bool KnxReadInit { get; set; }
        [JsonProperty("knx/DPT")] public string KnxDPT { get; set; }

        public override string GetDpt(object value = null)
        {
            return KnxDPT;
        }
        
        public override string GetReadAddress(object value = null)
        {
            return KnxFeedbackAddress;
        }

        /// <summary>
        /// Returns null because this class has no write address.
        /// </summary>
        public override string GetWriteAddress(object value = null)
        {
            return null;
        }

        /// <summary>
        /// Unlike the other classes it adds its single R entry without checking the address, so the
        /// list always has exactly one entry, even when the address is null.
        /// </summary>
        public override List<JObject> ToJson()
        {
            var list = new List<JObject>();
            list.Add(new JObject(new JProperty("address", this.KnxFeedbackAddress),
                new JProperty("onstartread", this.KnxReadInit),
                new JProperty("validity", 3000),
                new JProperty("dpt_id", this.GetDpt()),
                new JProperty("mode", "R")));
            return list;
        }
    }

    /// <summary>
    /// Color parameter with per-channel addresses; KnxColorMode 0 treats red, green and blue as
    /// separate values, while mode 1 carries the whole color in one value.
    /// </summary>
    public class KnxProprietiesRGB : KnxProprietiesBase
    {
        [JsonProperty("knx/color/mode")] public int KnxColorMode { get; set; }

        [JsonProperty("knx/red/write-address")]
        public string KnxRedWriteAddress { get; set; }

        [JsonProperty("knx/red/feedback-address")]
        public string KnxRedFeedbackAddress { get; set; }

        [JsonProperty("knx/green/write-address")]
        public string KnxGreenWriteAddress { get; set; }

        [JsonProperty("knx/green/feedback-address")]
        public string KnxGreenFeedbackAddress { get; set; }

        [JsonProperty("knx/blue/write-address")]
        public string KnxBlueWriteAddress { get; set; }

        [JsonProperty("knx/blue/feedback-address")]
        public string KnxBlueFeedbackAddress { get; set; }

        public int last_value { get; set; } = 0;

        /// <summary>
        /// Mode 0 gives "5.002" for every channel and mode 1 gives "232.600"; any other mode yields
        /// an empty string.
        /// </summary>
        public override string GetDpt(object value = null)
        {
            var dpt = "";
            switch (this.KnxColorMode)
            {
                case 0:
                    dpt = "5.002";
                    break;
                case 1:
                    dpt = "232.600";
                    break;
            }

            return dpt;
        }

        /// <summary>
        /// Only the red addresses are reported, and in mode 1 they are the only ones ToJson emits.
        /// </summary>
        public override string GetReadAddress(object value = null)
        {
            return KnxRedFeedbackAddress;
        }

        public override string GetWriteAddress(object value = null)
        {
            return KnxRedWriteAddress;
        }

        /// <summary>
        /// Red write and feedback entries are always considered; green and blue entries are added
        /// only in mode 0, so mode 1 yields at most two entries and mode 0 at most six.
        /// </summary>
        public override List<JObject> ToJson()
        {
            var list = new List<JObject>();
            if (KnxRedWriteAddress != null && KnxRedWriteAddress != "")
            {
                list.Add(new JObject(new JProperty("address", this.KnxRedWriteAddress),
                    new JProperty("onstartread", this.KnxReadInit),
                    new JProperty("validity", 3000),
                    new JProperty("dpt_id", this.GetDpt()),
                    new JProperty("mode", "W")));
            }
            if (KnxRedFeedbackAddress != null && KnxRedFeedbackAddress != "")
            {
                list.Add(new JObject(new JProperty("address", this.KnxRedFeedbackAddress),
                    new JProperty("onstartread", this.KnxReadInit),
                    new JProperty("validity", 3000),
                    new JProperty("dpt_id", this.GetDpt()),
                    new JProperty("mode", "R")));
            }
            if (this.KnxColorMode == 0)
            {
                if (KnxGreenWriteAddress != null && KnxGreenWriteAddress != "")
                {
                    list.Add(new JObject(new JProperty("address", this.KnxGreenWriteAddress),
                        new JProperty("onstartread", this.KnxReadInit),
                        new JProperty("validity", 3000),
                        new JProperty("dpt_id", this.GetDpt()),
                        new JProperty("mode", "W")));
                }
                if (KnxGreenFeedbackAddress != null && KnxGreenFeedbackAddress != "")
                {
                    list.Add(new JObject(new JProperty("address", this.KnxGreenFeedbackAddress),
                        new JProperty("onstartread", this.KnxReadInit),
                        new JProperty("validity", 3000),
                        new JProperty("dpt_id", this.GetDpt()),
                        new JProperty("mode", "R")));
                }
                if (KnxBlueWriteAddress != null && KnxBlueWriteAddress != "")
                {
                    list.Add(new JObject(new JProperty("address", this.KnxBlueWriteAddress),
                        new JProperty("onstartread", this.KnxReadInit),
                        new JProperty("validity", 3000),
                        new JProperty("dpt_id", this.GetDpt()),
                        new JProperty("mode", "W")));
                }
                if (KnxBlueFeedbackAddress != null && KnxBlueFeedbackAddress != "")
                {
                    list.Add(new JObject(new JProperty("address", this.KnxBlueFeedbackAddress),
                        new JProperty("onstartread", this.KnxReadInit),
                        new JProperty("validity", 3000),
                        new JProperty("dpt_id", this.GetDpt()),
                        new JProperty("mode", "R")));
                }
            }
            return list;
        }

        /// <summary>
        /// Each channel test casts both ints to uint, so a negative int keeps its bit pattern,
        /// extracts that channel from each and returns true when the two differ.
        /// </summary>
        public bool isRedChanged(int value, int new_value)
        {
            if (JalrovexColorUtils.getRed((uint)value) != JalrovexColorUtils.getRed((uint)new_value))
                return true;
            return false;
        }
        public bool isGreenChanged(int value, int new_value)
        {
            if (JalrovexColorUtils.getGreen((uint)value) != JalrovexColorUtils.getGreen((uint)new_value))
                return true;
            return false;
        }
        public bool isBlueChanged(int value, int new_value)
        {
            if (JalrovexColorUtils.getBlue((uint)value) != JalrovexColorUtils.getBlue((uint)new_value))
                return true;
            return false;
        }


    }

    /// <summary>
    /// Shutter with separate long- and short-operation write addresses; the command number passed
    /// to GetDpt and GetWriteAddress selects between them.
    /// </summary>
    public class KnxProprietiesShutter : KnxProprietiesBase
    {
        [JsonProperty("knx/long-operation/write-address")]
        public string KnxLongOperationWriteAddress { get; set; }

        [JsonProperty("knx/long-operation/feedback-address")]
        public string KnxLongOperationFeedbackAddress { get; set; }

        [JsonProperty("knx/short-operation/write-address")]
        public string KnxShortOperationWriteAddress { get; set; }

        [JsonProperty("knx/short-operation/feedback-address")]
        public string KnxShortOperationFeedbackAddress { get; set; }

        [JsonProperty("knx/invert-up-down")] public bool KnxInvertUpDown { get; set; }

        /// <summary>
        /// Convert.ToInt32 turns the command into 1 long, 2 short or 3 stop; stop shares "1.009"
        /// with long, and any other number, including a null value converted to 0, yields an empty
        /// string.
        /// </summary>
        public override string GetDpt(object value = null)
        {
            var dpt = "";
            switch (Convert.ToInt32(value))
            {
                case 1: //Long
                    dpt = "1.009";
                    break;
                case 2: //Short
                    dpt = "1.010";
                    break;
                case 3: //stop
                    dpt = "1.009";
                    break;
            }

            return dpt;
        }


        public override string GetReadAddress(object value = null)
        {
            return null;
        }

        /// <summary>
        /// Stop (3) goes to the long-operation address; any other number returns an empty string
        /// rather than null.
        /// </summary>
        public override string GetWriteAddress(object value = null)
        {
            var addresses = "";
            switch (Convert.ToInt32(value))
            {
                case 1: //Long
                    addresses = KnxLongOperationWriteAddress;
                    break;
                case 2: //Short
                    addresses = KnxShortOperationWriteAddress;
                    break;
                case 3: //stop
                    addresses = KnxLongOperationWriteAddress;
                    break;
            }

            return addresses;
        }

        /// <summary>
        /// No entries are built for the shutter; callers receive null instead of a list.
        /// </summary>
        public override List<JObject> ToJson()
        {
            return null;
        }
    }
}
