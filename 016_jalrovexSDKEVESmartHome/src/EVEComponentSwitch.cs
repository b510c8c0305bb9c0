/*
 * Keeps a switch's on/off value and moves it between MQTT messages, incoming topic data and state
 * dictionaries. UpdateValue turns boolean text, "1" or "0" into PowerValue for ON_OFF traits only.
 * UpdateMqtt and UpdateTraitByTopic both call UpdateValue first and act only when it reports a
 * change. GetStates and SetStates expose PowerValue under "powerValue", or under "on" in the
 * GOOGLE format.
 */
using jalrovex.SDK.EVE.MQTT;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentSwitch : EVEComponentBase
    {
        public override string UUID { get; set; } = "";
        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.SWITCH;
        public override string ParameterID { get; set; } = "";
        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();
        public override EVEComponentName Name { get; set; } = new EVEComponentName();
        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();
        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();

        [JsonProperty(PropertyName = "powerValue")]
        public bool PowerValue { get; set; }

        /// <summary>
        /// The payload is the caller's data as UTF-8 text, not PowerValue. Sending "1" publishes
        /// "1", not "True".
        /// </summary>
        public override MqttMessage UpdateMqtt(string parameterID, object data)
        {
            if (UpdateValue(parameterID, data))
            {
                List<EVESmartHomeTrait> matches = Traits.Where(x => x.ParameterID == parameterID).ToList();
                if (matches.Count > 0)
                {
                    MqttMessage mqttMessage = new MqttMessage()
                    {
                        Payload = Encoding.UTF8.GetBytes(data.ToString()),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = matches.First().Topic
                    };
                    return mqttMessage;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same as the ID overload, but traits are selected by type for both the update and the
        /// topic lookup.
        /// </summary>
        public override MqttMessage UpdateMqtt(EVETraitType traitType, object data)
        {
            if (UpdateValue(traitType, data))
            {
                List<EVESmartHomeTrait> matches = Traits.Where(x => x.TraitType == traitType).ToList();
                if (matches.Count > 0)
                {

                    MqttMessage mqttMessage = new MqttMessage()
                    {
                        Payload = Encoding.UTF8.GetBytes(data.ToString()),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = matches.First().Topic
                    };
                    return mqttMessage;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            foreach (EVESmartHomeTrait trait in Traits)
            {
                if(trait.Topic == topic)
                {
                    // Updates by trait type, so every trait of this type is written, not only the
                    // one whose topic matched. The first topic match that reports a change is
                    // returned.
                    if (UpdateValue(trait.TraitType, data))
                    {
                        // Value is PowerValue for ON_OFF and stays null for any other type.
                        object parameterValue = null;
                        if (trait.TraitType == EVETraitType.ON_OFF)
                        {
                            parameterValue = PowerValue;
                        }

                        UpdateTraitInfo updateTrait = new UpdateTraitInfo()
                        {
                            ID = trait.ParameterID,
                            TraitType = trait.TraitType,
                            Value = parameterValue
                        };
                        return updateTrait;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Accepts a parameter ID, or a topic when no ID matches. Data counts as a change only when
        /// it reads as a boolean, "1" or "0".
        /// </summary>
        public override bool UpdateValue(string parameterID, object data)
        {
            bool hasChanged = false;
            List<EVESmartHomeTrait> matches = Traits.Where(x => x.ParameterID == parameterID).ToList();
            if(matches.Count == 0)
            {
                matches = Traits.Where(x => x.Topic == parameterID).ToList();
            }
            foreach (EVESmartHomeTrait trait in matches)
            {
                if (trait.TraitType == EVETraitType.ON_OFF)
                {
                    try
                    {
                        // For example, "TRUE" and "false" parse case-insensitively; "1" and "0"
                        // are checked next. Text like "on" leaves PowerValue as it was and returns
                        // false.
                        if (bool.TryParse(data.ToString(), out bool result))
                        {
                            PowerValue = result;
                            hasChanged = true;
                        }
                        else if(data.ToString() == "1")
                        {
                            PowerValue = true;
                            hasChanged = true;
                        }
                        else if(data.ToString() == "0")
                        {
                            PowerValue = false;
                            hasChanged = true;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return hasChanged;
        }

        /// <summary>
        /// hasChanged is overwritten on each pass, so only the last matching trait's result is
        /// returned.
        /// </summary>
        public override bool UpdateValue(EVETraitType traitType, object data)
        {
            bool hasChanged = false;
            List<EVESmartHomeTrait> matches = Traits.Where(x => x.TraitType == traitType).ToList();

            foreach (EVESmartHomeTrait trait in matches)
            {
                hasChanged = UpdateValue(trait.ParameterID, data);
            }
            return hasChanged;
        }

        public override void AddTrait(EVETraitType traitType)
        {
            AddTrait(traitType, "");
        }

        public override void AddTrait(EVETraitType traitType, string ID)
        {
            AddTrait(traitType, ID, "");
        }

        /// <summary>
        /// Only ON_OFF creates a trait; other types are ignored without error.
        /// </summary>
        public override void AddTrait(EVETraitType traitType, string ID, string topic)
        {
            if (traitType == EVETraitType.ON_OFF)
            {
                Traits.Add(new EveSmartHomeTraitOnOff()
                {
                    ParameterID = ID,
                    Topic = topic
                });
            }
        }

        /// <summary>
        /// ContainsKey prevents a duplicate-key exception when several ON_OFF traits exist. Without
        /// any ON_OFF trait the dictionary is empty.
        /// </summary>
        public override Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX)
        {
            Dictionary<string, object> states = new Dictionary<string, object>();
            foreach (EVESmartHomeTrait trait in Traits)
            {
                if (trait.TraitType == EVETraitType.ON_OFF)
                {
                    switch (formatType)
                    {
                        case EVEStateFormatType.JALROVEX:
                            if (!states.ContainsKey("powerValue"))
                            {
                                states.Add("powerValue", PowerValue);
                            }
                            break;
                        case EVEStateFormatType.GOOGLE:
                            if (!states.ContainsKey("on"))
                            {
                                states.Add("on", PowerValue);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            return states;
        }

        /// <summary>
        /// Only boolean text is accepted here, so "1" or "0" under "powerValue" is ignored, unlike
        /// in UpdateValue. Other keys and null values are skipped.
        /// </summary>
        public override void SetStates(Dictionary<string, object> states)
        {
            foreach (KeyValuePair<string, object> state in states)
            {
                if (state.Key == "powerValue" && state.Value != null)
                {
                    if(bool.TryParse(state.Value.ToString(), out bool result))
                    {
                        PowerValue = result;
                    }
                }
            }
        }
    }
}
