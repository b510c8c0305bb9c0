/*
 * Holds a light's brightness, colour and on/off state and keeps it in step with MQTT messages and
 * state dictionaries. Values reach the state through UpdateValue in one of two forms: a whole
 * light payload (an object or JSON text), or a single value parsed according to the type of each
 * matching trait. UpdateTraitByTopic sends an incoming message to the trait whose Topic matches.
 * UpdateMqtt applies a value and then builds an outgoing message that carries all three values.
 * GetStates and SetStates map the state to and from key/value dictionaries. Traits must be
 * registered with AddTrait first, because trait lookups scan that list in insertion order.
 */
using jalrovex.SDK.EVE.MQTT;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentLight : EVEComponentBase
    {
        #region fields

        /// <summary>
        /// The JSON name matches the key GetStates writes and SetStates reads in the JALROVEX
        /// format. The internal setter means code outside the assembly changes the value only
        /// through the update and SetStates methods.
        /// </summary>
        [JsonProperty(PropertyName = "brightnessValue")]
        public float BrightnessValue { get; internal set; }

        [JsonProperty(PropertyName = "colorValue")]
        public Color ColorValue { get; internal set; } = new Color("");

        [JsonProperty(PropertyName = "powerValue")]
        public bool PowerValue { get; internal set; }
        #endregion

        #region methods

        #region mqtt

        #region update mqtt
        /// <summary>
        /// Applies data through UpdateValue and, only if it is accepted, returns a message for the
        /// traits whose ParameterID equals parameterID. A null return does not mean the state is
        /// unchanged. UpdateValue also accepts whole payloads and topic matches, but this lookup
        /// uses ParameterID only, so such an update can change the state and still return null.
        /// </summary>
        public override MqttMessage UpdateMqtt(string parameterID, object data)
        {
            if (UpdateValue(parameterID, data))
            {
                List<EVESmartHomeTrait> results = Traits.Where(x => x.ParameterID == parameterID).ToList();

                if(results.Count > 0)
                {
                    string topic = results.First().Topic;
                    // If a COLOR_SPECTRUM trait shares the ID, its topic wins. Example: a
                    // BRIGHTNESS trait on topic a and a COLOR_SPECTRUM trait on topic b with the
                    // same ID send to b, whichever was added first.
                    List<EVESmartHomeTrait> resultsColor = results.Where(x => x.TraitType == EVETraitType.COLOR_SPECTRUM).ToList();
                    if(resultsColor.Count > 0)
                    {
                        topic = resultsColor.First().Topic;
                    }

                    // The payload always carries brightness, power and colour together, not just
                    // the value that changed. AtLeastOnce lets the broker deliver a message more
                    // than once, and Retain false means late subscribers do not get this state.
                    MqttMessage message = new MqttMessage
                    {
                        Payload = new EVEComponentLightMqttPayload { BrightnessValue = BrightnessValue, PowerValue = PowerValue, ColorValue = this.ColorValue }.ToByteArray(),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = topic
                    };

                    return message;
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Applies data to every trait of traitType and sends on the first such trait's topic in
        /// Traits order, with no colour-topic preference. The type-based UpdateValue parses single
        /// values only, so a whole light payload passed here is not recognised as one.
        /// </summary>
        public override MqttMessage UpdateMqtt(EVETraitType traitType, object data)
        {
            if (UpdateValue(traitType, data))
            {
                List<EVESmartHomeTrait> results = Traits.Where(x => x.TraitType == traitType).ToList();

                if (results.Count > 0)
                {
                    MqttMessage message = new MqttMessage
                    {
                        Payload = new EVEComponentLightMqttPayload { BrightnessValue = BrightnessValue, PowerValue = PowerValue, ColorValue = this.ColorValue }.ToByteArray(),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = results.First().Topic
                    };

                    return message;
                }

                return null;
            }

            return null;
        }
        #endregion

        #region update trait

        /// <summary>
        /// Walks the traits whose Topic equals topic and, for each, tries three forms in order: a
        /// payload object, JSON light-payload text, then a single value parsed for that trait's
        /// type. The first form that succeeds is applied and described in the returned
        /// UpdateTraitInfo. When a trait's attempt fails, the loop moves to the next trait on the
        /// same topic, and null is returned if none accepts the data.
        /// </summary>
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            foreach (EVESmartHomeTrait trait in Traits)
            {
                if (trait.Topic == topic)
                {
                    // For a payload object, fields left null are skipped. So a payload carrying
                    // only PowerValue keeps the current brightness and colour.
                    if (data is EVEComponentLightMqttPayload)
                    {
                        try
                        {
                            var payload = (data as EVEComponentLightMqttPayload);

                            if (payload != null)
                            {
                                if (payload.ColorValue != null)
                                {
                                    this.ColorValue = payload.ColorValue;
                                }

                                if (payload.BrightnessValue != null)
                                {
                                    this.BrightnessValue = (float)payload.BrightnessValue;
                                }

                                if (payload.PowerValue != null)
                                {
                                    this.PowerValue = (bool)payload.PowerValue;
                                }
                            }

                            // Value is the received payload, not the merged state, so callers see
                            // only the fields that were sent.
                            return new UpdateTraitInfo { ID = trait.ParameterID, TraitType = trait.TraitType, Value = payload };
                        }
                        catch
                        {
                            continue;
                        }
                    }

                    // IsValidJson runs first, so IsLightPayload only deserializes text the
                    // validator accepts. JSON that sets none of the payload's three values, such
                    // as an HSB colour object, falls through to the per-trait parsing below.
                    if (!string.IsNullOrEmpty(data.ToString()) && EVEComponentUtility.IsValidJson(data.ToString()) == true && IsLightPayload(data.ToString()))
                    {
                        try
                        {
                            var payload = JsonConvert.DeserializeObject<EVEComponentLightMqttPayload>(data.ToString());
                            if (payload != null)
                            {
                                if (payload.ColorValue != null)
                                {
                                    this.ColorValue = payload.ColorValue;
                                }

                                if (payload.BrightnessValue != null)
                                {
                                    this.BrightnessValue = (float)payload.BrightnessValue;
                                }

                                if (payload.PowerValue != null)
                                {
                                    this.PowerValue = (bool)payload.PowerValue;
                                }

                                return new UpdateTraitInfo { ID = trait.ParameterID, TraitType = trait.TraitType, Value = payload };
                            }
                            else
                            { 
                                continue;
                            }
                        }
                        catch
                        {
                            continue;
                        }
                    }
                    else if(UpdateValue(trait.TraitType, data) == true)
                    {
                        // Stays null for trait types this switch does not list; AddTrait in this
                        // class never creates such traits.
                        dynamic dataForReturn = null;
                        switch (trait.TraitType)
                        {
                            case EVETraitType.BRIGHTNESS: { dataForReturn = this.BrightnessValue; break; }
                            case EVETraitType.COLOR_SPECTRUM: { dataForReturn = this.ColorValue.ToHexColor(); break; }
                            case EVETraitType.ON_OFF: { dataForReturn = this.PowerValue; break; }
                        }

                        return new UpdateTraitInfo { ID = trait.ParameterID, TraitType = trait.TraitType, Value = dataForReturn };
                    }
                }
            }

            return null;
        }
        #endregion

        #endregion
        #region update value

        /// <summary>
        /// Accepts a whole light payload (object or JSON) whether or not any trait exists.
        /// Otherwise it parses data as one value for each trait whose ParameterID equals
        /// parameterID, falling back to traits whose Topic equals it. An empty parameterID or null
        /// data returns false with no change. A payload object counts as accepted even if all its
        /// fields are null. Parse errors are swallowed and keep the earlier value.
        /// </summary>
        public override bool UpdateValue(string parameterID, object data)
        {
            var returnValue = false;

            if (!string.IsNullOrEmpty(parameterID) && data != null)
            {
                if (data is EVEComponentLightMqttPayload)
                {
                    try
                    {
                        var payload = (data as EVEComponentLightMqttPayload);

                        if (payload != null)
                        {
                            if (payload.ColorValue != null)
                            {
                                this.ColorValue = payload.ColorValue;
                            }

                            if (payload.BrightnessValue != null)
                            {
                                this.BrightnessValue = (float)payload.BrightnessValue;
                            }

                            if (payload.PowerValue != null)
                            {
                                this.PowerValue = (bool)payload.PowerValue;
                            }

                            returnValue = true;
                        }
                    }
                    catch
                    {
                    }
                }
                else if (!string.IsNullOrEmpty(data.ToString()) && EVEComponentUtility.IsValidJson(data.ToString()) == true && IsLightPayload(data.ToString()))
                {
                    try
                    {
                        var payload = JsonConvert.DeserializeObject<EVEComponentLightMqttPayload>(data.ToString());
                        if (payload != null)
                        {
                            if (payload.ColorValue != null)
                            {
                                this.ColorValue = payload.ColorValue;
                            }

                            if (payload.BrightnessValue != null)
                            {
                                this.BrightnessValue = (float)payload.BrightnessValue;
                            }

                            if (payload.PowerValue != null)
                            {
                                this.PowerValue = (bool)payload.PowerValue;
                            }

                            returnValue = true;
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // An ID that names no trait is tried as a topic, so callers may pass either.
                    // If both lookups find nothing, the state is untouched and false is returned.
                    var results = Traits.Where(x => x.ParameterID == parameterID).ToList();

                    if (results.Count().Equals(0))
                    {
                        results = Traits.Where(x => x.Topic == parameterID).ToList();
                    }

                    foreach (var result in results)
                    {
                        switch (result.TraitType)
                        {
                            case EVETraitType.BRIGHTNESS:
                                {
                                    // Example: "0.5" parses under the invariant culture as 0.5.
                                    // "0,5" fails there, and a current culture with a comma
                                    // decimal separator then reads it as 0.5.
                                    float fData;
                                    try
                                    {
                                        // Parsing tries the invariant culture first, then the
                                        // machine's current culture.
                                        if (float.TryParse(data.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out fData) || float.TryParse(data.ToString(), out fData))
                                        {
                                            // Stored as parsed with no range check, so "150" is
                                            // kept as 150.
                                            this.BrightnessValue = fData;
                                            returnValue = true;
                                        }
                                        else
                                        { break; }
                                    }
                                    catch
                                    { }
                                    break;
                                }
                            case EVETraitType.COLOR_SPECTRUM:
                                {
                                    Color colorData;

                                    try
                                    {
                                        // Hex is tried first; only when FromHexColor gives null is
                                        // the text read as HSB JSON. An exception from either step
                                        // ends this trait's attempt with ColorValue unchanged.
                                        colorData = Color.FromHexColor(data.ToString());

                                        if (colorData == null)
                                        {
                                            var hsbData = JsonConvert.DeserializeObject<HSBColor>(data.ToString());
                                            if (hsbData != null)
                                            {
                                                colorData = hsbData.ToColor();
                                            }
                                        }

                                        if (colorData != null)
                                        {
                                            this.ColorValue = colorData;
                                            returnValue = true;
                                        }
                                        break;
                                    }
                                    catch
                                    { }

                                    break;
                                }
                            case EVETraitType.ON_OFF:
                                {
                                    try
                                    {
                                        bool boolParse;

                                        // bool.TryParse accepts "true" and "false" in any letter
                                        // case, and "1" and "0" are also accepted. Any other text
                                        // leaves PowerValue unchanged and does not set the result.
                                        if (bool.TryParse(data.ToString(), out boolParse) == true)
                                        {
                                            this.PowerValue = boolParse;
                                            returnValue = true;
                                        }
                                        else if (data.ToString() == "1")
                                        {
                                            this.PowerValue = true;
                                            returnValue = true;
                                        }
                                        else if (data.ToString() == "0")
                                        {
                                            this.PowerValue = false;
                                            returnValue = true;
                                        }
                                    }
                                    catch
                                    {

                                    }

                                    break;
                                }
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Parses data as a single value for every trait of traitType; there is no whole-payload
        /// path here. Null data makes ToString throw inside each try, and the exception is
        /// swallowed, so the result is false. With no trait of that type, nothing changes and false
        /// is returned.
        /// </summary>
        public override bool UpdateValue(EVETraitType traitType, object data)
        {
            var returnValue = false;

            foreach (EVESmartHomeTrait result in Traits.Where(x => x.TraitType == traitType).ToList())
            {
                switch (result.TraitType)
                {
                    case EVETraitType.BRIGHTNESS:
                        {
                            try
                            {
                                float fData;

                                if (float.TryParse(data.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out fData) || float.TryParse(data.ToString(), out fData))
                                {
                                    this.BrightnessValue = fData;
                                    returnValue = true;
                                }
                                else
                                { break; }
                            }
                            catch
                            { }
                            break;
                        }
                    case EVETraitType.COLOR_SPECTRUM:
                        {
                            try
                            {
                                var cColorData = Color.FromHexColor(data.ToString());

                                if (cColorData != null)
                                {
                                    this.ColorValue = cColorData;
                                    returnValue = true;
                                }

                                // HSB JSON has its own try, so a failed HSB parse after a null hex
                                // result still leaves ColorValue as it was.
                                if (cColorData == null)
                                {
                                    try
                                    {
                                        var cColorHSBData = JsonConvert.DeserializeObject<HSBColor>(data.ToString());

                                        if (cColorHSBData != null)
                                        {
                                            this.ColorValue = cColorHSBData.ToColor();
                                            returnValue = true;
                                        }
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                            }
                            catch
                            { }

                            break;
                        }
                    case EVETraitType.ON_OFF:
                        {
                            try
                            {
                                bool boolParse = false;

                                if (bool.TryParse(data.ToString(), out boolParse) == true)
                                {
                                    this.PowerValue = boolParse;
                                    returnValue = true;
                                }
                                else if (data.ToString() == "1")
                                {
                                    this.PowerValue = true;
                                    returnValue = true;
                                }
                                else if (data.ToString() == "0")
                                {
                                    this.PowerValue = false;
                                    returnValue = true;
                                }
                            }
                            catch
                            {
                            }

                            break;
                        }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Reports whether the JSON sets at least one of the three light values. An object carrying
        /// only a colour counts, while {} deserializes with all three null and does not.
        /// </summary>
        private static bool IsLightPayload(string json)
        {
            var payload = JsonConvert.DeserializeObject<EVEComponentLightMqttPayload>(json);
            return payload != null && (payload.ColorValue != null || payload.BrightnessValue != null || payload.PowerValue != null);
        }

        #endregion
        #region traits

        /// <summary>
        /// A trait added without an ID or topic gets empty strings. It can still be reached by
        /// type, but UpdateValue(string, object) rejects an empty ID.
        /// </summary>
        public override void AddTrait(EVETraitType traitType)
        {
            AddTrait(traitType, "");
        }

        public override void AddTrait(EVETraitType traitType, string ID)
        {
            AddTrait(traitType, ID, "");
        }

        /// <summary>
        /// Only BRIGHTNESS, ON_OFF and COLOR_SPECTRUM create a trait; other types are ignored
        /// without error. Nothing checks for duplicates, so adding a type twice gives two traits,
        /// and lookups then take the first.
        /// </summary>
        public override void AddTrait(EVETraitType traitType, string ID, string topic)
        {
            switch (traitType)
            {
                case EVETraitType.BRIGHTNESS:
                    {
                        this.Traits.Add(new EveSmartHomeTraitBrightness() { ParameterID = ID, Topic = topic });
                        break;
                    }
                case EVETraitType.ON_OFF:
                    {
                        this.Traits.Add(new EveSmartHomeTraitOnOff() { ParameterID = ID, Topic = topic });
                        break;
                    }
                case EVETraitType.COLOR_SPECTRUM:
                    {
                        this.Traits.Add(new EveSmartHomeTraitColorSpectrum() { ParameterID = ID, Topic = topic });
                        break;
                    }
            }
        }

        #endregion

        #region states
        /// <summary>
        /// Adds one entry per trait type present. The keys are brightnessValue, powerValue and
        /// colorValue for JALROVEX, or brightness, on and color for GOOGLE. The ContainsKey checks
        /// stop extra traits of the same type from adding entries, and any other format type yields
        /// an empty dictionary.
        /// </summary>
        public override Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX)
        {
            var returnValue = new Dictionary<string, object>();

            foreach (var result in this.Traits)
            {
                switch (result.TraitType)
                {
                    case EVETraitType.BRIGHTNESS:
                        {
                            switch (formatType)
                            {
                                case EVEStateFormatType.JALROVEX:
                                    {
                                        if (returnValue.ContainsKey("brightnessValue") == true)
                                        { continue; }
                                        else
                                        { returnValue.Add("brightnessValue", BrightnessValue); }
                                        break;
                                    }
                                case EVEStateFormatType.GOOGLE:
                                    {
                                        if (returnValue.ContainsKey("brightness") == true)
                                        { continue; }
                                        else
                                        { returnValue.Add("brightness", BrightnessValue); }
                                        break;
                                    }
                            }
                            break;
                        }
                    case EVETraitType.ON_OFF:
                        {
                            switch (formatType)
                            {
                                case EVEStateFormatType.JALROVEX:
                                    {
                                        if (returnValue.ContainsKey("powerValue") == true)
                                        { continue; }
                                        else
                                        { returnValue.Add("powerValue", this.PowerValue); }
                                        break;
                                    }
                                case EVEStateFormatType.GOOGLE:
                                    {
                                        if (returnValue.ContainsKey("on") == true)
                                        { continue; }
                                        else
                                        { returnValue.Add("on", this.PowerValue); }
                                        break;
                                    }
                            }
                            break;
                        }
                    case EVETraitType.COLOR_SPECTRUM:
                        {
                            switch (formatType)
                            {
                                case EVEStateFormatType.JALROVEX:
                                    {
                                        if (returnValue.ContainsKey("colorValue") != true)
                                        returnValue.Add("colorValue", ColorValue);
                                        break;
                                    }
                                case EVEStateFormatType.GOOGLE:
                                    {
                                        if (returnValue.ContainsKey("color") != true)
                                        returnValue.Add("color", "{\"spectrumRgb\":" + ColorValue.ToIntColorWithoutAlpha() + "}");
                                        break;
                                    }
                            }

                            break;
                        }
                }
            }
            return returnValue;
        }
        #endregion
        
        #region states(set)
        /// <summary>
        /// Applies the known keys and ignores the rest; values that fail to parse are skipped, so a
        /// partly bad dictionary changes only what it can. Parsing is stricter than in UpdateValue:
        /// "1" and "0" are not accepted for power, and brightness is read with the current culture
        /// only.
        /// </summary>
        public override void SetStates(Dictionary<string, object> states)
        {
            foreach (var state in states)
            {
                switch (state.Key)
                {
                    case "powerValue":
                        {
                            var _powerValue = false;
                            if (bool.TryParse(state.Value.ToString(), out _powerValue) == true)
                            {
                                this.PowerValue = _powerValue;
                            }
                            break;
                        }

                    case "brightnessValue":
                        {
                            var _brightnessValue = 0f;
                            // Uses default float styles with the current culture. On a culture
                            // whose decimal separator is a comma, "0.5" is not read as one half.
                            if (float.TryParse(state.Value.ToString(), out _brightnessValue) == true)
                            {
                                this.BrightnessValue = _brightnessValue;
                            }
                            break;
                        }
                    case "colorValue":
                        {
                            if (state.Value is string)
                            {
                                // A string value is read as Color JSON, or else as a hex colour.
                                Color _strColor = null;
                                try
                                {
                                    _strColor = JsonConvert.DeserializeObject<Color>(state.Value.ToString());
                                }
                                catch
                                {
                                    _strColor = Color.FromHexColor(state.Value.ToString());
                                }

                                // If the JSON parses to null, as the literal null does, the hex
                                // fallback is not tried and ColorValue stays as it was.
                                if (_strColor != null)
                                {
                                    this.ColorValue = _strColor;
                                }
                            }
                            else if (state.Value is Color)
                            {
                                // Color is a reference type here, so the caller's instance itself
                                // is stored.
                                this.ColorValue = state.Value as Color;
                            }
                            else
                            {
                                // Any other type is turned to text and read as Color JSON only.
                                // Empty text or a parse error leaves ColorValue unchanged.
                                try
                                {
                                    var _clrValue = state.Value.ToString();
                                    Color _color = null;

                                    if (string.IsNullOrEmpty(_clrValue) == false)
                                    {
                                        _color = JsonConvert.DeserializeObject<Color>(_clrValue);
                                    }

                                    if (_color != null)
                                    {
                                        this.ColorValue = _color;
                                    }
                                }
                                catch
                                {
                                }
                            }
                            break;
                        }
                }
            }
        }
        #endregion


        #endregion
        #region attributes
        public override string UUID { get; set; } = "";

        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.LIGHT;

        public override string ParameterID { get; set; } = "";

        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();

        public override EVEComponentName Name { get; set; } = new EVEComponentName();

        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();

        /// <summary>
        /// This list is get-only but mutable and is filled by AddTrait. Lookups take matches in
        /// insertion order, so the first trait added decides the topic when several match.
        /// </summary>
        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();

        #endregion
        #region constructors
        #endregion
    }
}
