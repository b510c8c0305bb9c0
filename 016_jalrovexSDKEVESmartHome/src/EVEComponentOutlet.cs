/*
 * Holds an outlet's on/off state and keeps it in step with MQTT messages and state dictionaries,
 * using ON_OFF traits only. UpdateValue finds traits by ParameterID or Topic and parses data as a
 * boolean. UpdateMqtt applies that value and returns a message for the matching trait, and
 * UpdateTraitByTopic handles an incoming message by topic. GetStates and SetStates map PowerValue
 * to and from dictionaries in JALROVEX or GOOGLE naming.
 */
using jalrovex.SDK.EVE.MQTT;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentOutlet : EVEComponentBase
    {
        #region fields

        /// <summary>
        /// The setter is public, so outside code can change the value without going through
        /// UpdateValue.
        /// </summary>
        [JsonProperty(PropertyName = "powerValue")]
        public bool PowerValue { get; set; }
        #endregion
        #region methods

        #region mqtt

        #region update mqtt
        /// <summary>
        /// Applies data through UpdateValue and, when it is accepted, returns a message on the
        /// first trait whose ParameterID matches. The payload is data's own text in UTF-8, not the
        /// stored value: sending "0" switches off and publishes "0", not "False". If UpdateValue
        /// matched by Topic, no trait has that ParameterID, so null is returned even though
        /// PowerValue changed.
        /// </summary>
        public override MqttMessage UpdateMqtt(string parameterID, object data)
        {
            if (UpdateValue(parameterID, data))
            {
                List<EVESmartHomeTrait> results = Traits.Where(x => x.ParameterID == parameterID).ToList();

                if (results.Count > 0)
                {
                    MqttMessage message = new MqttMessage
                    {
                        Payload = Encoding.UTF8.GetBytes(data.ToString()),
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

        /// <summary>
        /// Works like the ParameterID overload, but finds traits by type and publishes on the first
        /// one in Traits order.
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
                        Payload = Encoding.UTF8.GetBytes(data.ToString()),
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
        /// Returns the new PowerValue for the first trait on this topic whose update succeeds, or
        /// null if no trait has the topic or the data does not parse. The update goes through the
        /// type-based UpdateValue, so every ON_OFF trait is updated, not only the one on this
        /// topic.
        /// </summary>
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            foreach (EVESmartHomeTrait trait in Traits)
            {
                if (trait.Topic == topic)
                {
                    if (this.UpdateValue(trait.TraitType, data) == true)
                    {
                        dynamic dataForReturn = null;
                        switch (trait.TraitType)
                        {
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
        /// Finds traits by ParameterID, falling back to Topic, and parses data for each ON_OFF
        /// trait. Accepted values are "true" or "false" in any case, and "1" or "0". Anything else
        /// returns false with PowerValue unchanged, as does null data, whose ToString throws inside
        /// the try.
        /// </summary>
        public override bool UpdateValue(string parameterID, object data)
        {
            var returnValue = false; 

            var results = Traits.Where(x => x.ParameterID == parameterID).ToList();

            if(results.Count().Equals(0))
            {
                results = Traits.Where(x => x.Topic == parameterID).ToList();
            }

            foreach (var result in results)
            {
                switch (result.TraitType)
                {
                    case EVETraitType.ON_OFF:
                        {
                            try
                            {
                                bool boolParse;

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
        /// Calls the ParameterID overload once per ON_OFF trait. Each call overwrites returnValue,
        /// so the result is that of the last trait. Each call looks up a trait's own ParameterID,
        /// so it always finds at least that trait.
        /// </summary>
        public override bool UpdateValue(EVETraitType traitType, object data)
        {
            var returnValue = false;

            foreach (EVESmartHomeTrait result in Traits.Where(x => x.TraitType == traitType).ToList())
            {
                returnValue = UpdateValue(result.ParameterID, data);
            }

            return returnValue;
        }

        #endregion
        #region traits

        public override void AddTrait(EVETraitType traitType)
        {
            AddTrait(traitType, "");
        }

        public override void AddTrait(EVETraitType traitType, string ID)
        {
            AddTrait(traitType, ID, "");
        }

        /// <summary>
        /// Only ON_OFF creates a trait; other types are ignored without error, and nothing checks
        /// for duplicates. The shorter overloads pass empty strings for ID and topic.
        /// </summary>
        public override void AddTrait(EVETraitType traitType, string ID, string topic)
        {
            switch (traitType)
            {
                case EVETraitType.ON_OFF:
                    {
                        this.Traits.Add(new EveSmartHomeTraitOnOff() { ParameterID = ID, Topic = topic });
                        break;
                    }
            }
        }

        #endregion
        #region states
        /// <summary>
        /// Adds powerValue (JALROVEX) or on (GOOGLE) once, however many ON_OFF traits exist; any
        /// other format gives an empty dictionary.
        /// </summary>
        public override Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX)
        {
            var returnValue = new Dictionary<string, object>();

            foreach (var result in this.Traits)
            {
                switch (result.TraitType)
                {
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
                                        if (returnValue.ContainsKey("on") != true)
                                        { returnValue.Add("on", this.PowerValue); }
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
        /// Only powerValue is read, and only through bool.TryParse. So "1" and "0", which
        /// UpdateValue accepts, leave PowerValue unchanged here, and other keys are ignored.
        /// </summary>
        public override void SetStates(Dictionary<string, object> states)
        {
            foreach (var state in states)
            {
                switch (state.Key)
                {
                    case "powerValue":
                        {
                            var powerValue = false;
                            if (bool.TryParse(state.Value.ToString(), out powerValue) == true)
                            {
                                this.PowerValue = powerValue;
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

        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.OUTLET;

        public override string ParameterID { get; set; } = "";

        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();

        public override EVEComponentName Name { get; set; } = new EVEComponentName();

        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();

        /// <summary>
        /// Filled by AddTrait; lookups take matches in insertion order, so the first trait added
        /// decides the topic.
        /// </summary>
        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();
        #endregion
        #region constructors
        #endregion
    }
}
