/*
 * Keeps one shared TemperatureSettingsState for a thermostat and moves it between MQTT messages,
 * incoming payloads and key-value state dictionaries. Incoming data is either an
 * EVEComponentTemperatureSettingsMqttPayload or its JSON text. It goes through UpdateValue, which
 * finds traits by parameter ID, or by topic when no ID matches, and copies all six fields into the
 * state. UpdateMqtt and UpdateTraitByTopic call UpdateValue first and build an outgoing message or
 * update record only when it reports success. GetStates reports only while a TEMPERATURE_SETTING
 * trait is present, while SetStates writes the state without looking at Traits.
 */
using jalrovex.SDK.EVE.MQTT;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace jalrovex.SDK.EVE.SmartHome
{
    /// <summary>
    /// UpdateValue writes state only for TEMPERATURE_SETTING traits, and all traits share the
    /// single TemperatureSettingsState instead of keeping one each.
    /// </summary>
    public class EVEComponentThermostat : EVEComponentBase
    {
        public EVEComponentThermostat() :
            base()
        {
        }

        /// <summary>
        /// The payload is the UTF-8 bytes of data.ToString(), not the merged state, so a JSON
        /// string is sent on as received. The topic comes from the first trait whose ParameterID
        /// equals parameterID. If UpdateValue matched only through its topic fallback, this lookup
        /// finds nothing and null is returned although the state has already changed.
        /// </summary>
        public override MqttMessage UpdateMqtt(string parameterID, object data)
        {
            if (UpdateValue(parameterID, data))
            {
                List<EVESmartHomeTrait> traitInfos = Traits.Where(x => x.ParameterID == parameterID).ToList();

                if (traitInfos.Count > 0)
                {
                    // AtLeastOnce with Retain false means, under MQTT, the broker may deliver the
                    // message more than once and keeps no copy for later subscribers.
                    MqttMessage message = new MqttMessage()
                    {
                        Payload = Encoding.UTF8.GetBytes(data.ToString()),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = traitInfos.First().Topic
                    };

                    return message;
                }

                return null;
            }
            return null;
        }

        /// <summary>
        /// Unlike the string overload, this one publishes the whole current state through the
        /// payload's ToByteArray, so all six fields are sent. It returns null when no trait of
        /// traitType exists or when the last such trait rejected data.
        /// </summary>
        public override MqttMessage UpdateMqtt(EVETraitType traitType, object data)
        {
            if (UpdateValue(traitType, data))
            {
                // Several traits of the type still yield one message, sent to the first trait's
                // topic.
                List<EVESmartHomeTrait> traitInfos = Traits.Where(x => x.TraitType == traitType).ToList();

                if (traitInfos.Count > 0)
                {
                    MqttMessage message = new MqttMessage()
                    {
                        Payload = new EVEComponentTemperatureSettingsMqttPayload()
                        {
                            ThermostatHumidityAmbient = TemperatureSettingsState.ThermostatHumidityAmbient,
                            ThermostatMode = TemperatureSettingsState.ThermostatMode,
                            ThermostatTemperatureAmbient = TemperatureSettingsState.ThermostatTemperatureAmbient,
                            ThermostatTemperatureSetpoint = TemperatureSettingsState.ThermostatTemperatureSetpoint,
                            ThermostatTemperatureSetpointHigh = TemperatureSettingsState.ThermostatTemperatureSetpointHigh,
                            ThermostatTemperatureSetpointLow = TemperatureSettingsState.ThermostatTemperatureSetpointLow
                        }.ToByteArray(),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = traitInfos.First().Topic
                    };

                    return message;
                }

                return null;
            }
            return null;
        }

        /// <summary>
        /// Handles data arriving on topic. The first trait with that topic whose update succeeds
        /// gives the result; traits whose update fails are skipped. Null therefore means no trait
        /// has the topic or none accepted data. For a temperature trait, Value is a payload holding
        /// the stored state. For any other trait type, or when rebuilding the payload throws, Value
        /// is null.
        /// </summary>
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            foreach (EVESmartHomeTrait trait in Traits)
            {
                if (trait.Topic == topic)
                {
                    // This updates by trait type, so every trait of the same type is rewritten
                    // from data, not only the one bound to topic.
                    if (UpdateValue(trait.TraitType, data))
                    {
                        object info = null;

                        if (trait.TraitType == EVETraitType.TEMPERATURE_SETTING)
                        {
                            if (data is EVEComponentTemperatureSettingsMqttPayload)
                            {
                                try
                                {
                                    // UpdateValue has just copied these same fields from this
                                    // object into the state, so the assignments below keep its
                                    // values and Value hands the caller's own object back.
                                    EVEComponentTemperatureSettingsMqttPayload temperatureSettings = data as EVEComponentTemperatureSettingsMqttPayload;

                                    if (temperatureSettings != null)
                                    {
                                        temperatureSettings.ThermostatHumidityAmbient = TemperatureSettingsState.ThermostatHumidityAmbient;
                                        temperatureSettings.ThermostatMode = TemperatureSettingsState.ThermostatMode;
                                        temperatureSettings.ThermostatTemperatureAmbient = TemperatureSettingsState.ThermostatTemperatureAmbient;
                                        temperatureSettings.ThermostatTemperatureSetpoint = TemperatureSettingsState.ThermostatTemperatureSetpoint;
                                        temperatureSettings.ThermostatTemperatureSetpointHigh = TemperatureSettingsState.ThermostatTemperatureSetpointHigh;
                                        temperatureSettings.ThermostatTemperatureSetpointLow = TemperatureSettingsState.ThermostatTemperatureSetpointLow;
                                    }
                                    return new UpdateTraitInfo()
                                    {
                                        ID = trait.ParameterID,
                                        TraitType = trait.TraitType,
                                        Value = temperatureSettings
                                    };
                                }
                                catch
                                {

                                }
                            }
                            else
                            {
                                try
                                {
                                    // The text is parsed a second time because UpdateValue does
                                    // not return the object it parsed. The stored state is then
                                    // written into this new instance so that Value carries it.
                                    EVEComponentTemperatureSettingsMqttPayload temperatureSettings = JsonConvert.DeserializeObject<EVEComponentTemperatureSettingsMqttPayload>(data.ToString());

                                    if (temperatureSettings != null)
                                    {
                                        temperatureSettings.ThermostatHumidityAmbient = TemperatureSettingsState.ThermostatHumidityAmbient;
                                        temperatureSettings.ThermostatMode = TemperatureSettingsState.ThermostatMode;
                                        temperatureSettings.ThermostatTemperatureAmbient = TemperatureSettingsState.ThermostatTemperatureAmbient;
                                        temperatureSettings.ThermostatTemperatureSetpoint = TemperatureSettingsState.ThermostatTemperatureSetpoint;
                                        temperatureSettings.ThermostatTemperatureSetpointHigh = TemperatureSettingsState.ThermostatTemperatureSetpointHigh;
                                        temperatureSettings.ThermostatTemperatureSetpointLow = TemperatureSettingsState.ThermostatTemperatureSetpointLow;
                                    }

                                    return new UpdateTraitInfo()
                                    {
                                        ID = trait.ParameterID,
                                        TraitType = trait.TraitType,
                                        Value = temperatureSettings
                                    };
                                }
                                catch
                                {

                                }
                            }
                        }


                        // Reached for non-temperature traits and when the temperature branch
                        // threw. The update still counts as done, so the caller gets the trait's
                        // ID and type with a null Value.
                        return new UpdateTraitInfo()
                        {
                            ID = trait.ParameterID,
                            TraitType = trait.TraitType,
                            Value = info
                        };
                    }
                }
            }
            // No trait has this topic, or every trait with it rejected data.
            return null;
        }

        /// <summary>
        /// Looks traits up by ParameterID and, only when none match, treats parameterID as a topic,
        /// so an ID that equals another trait's topic never reaches that trait. Each matching
        /// TEMPERATURE_SETTING trait copies all six fields into the shared state; with several, the
        /// same values are written again. Returns true if any copy happened. Null data makes
        /// data.ToString() throw, the catch swallows it, and the result is false.
        /// </summary>
        public override bool UpdateValue(string parameterID, object data)
        {
            bool result = false;
            List<EVESmartHomeTrait> traits = Traits.Where(x => x.ParameterID == parameterID).ToList();
            if (traits.Count == 0)
            {
                traits = Traits.Where(x => x.Topic == parameterID).ToList();
            }

            foreach (EVESmartHomeTrait trait in traits)
            {
                if (trait.TraitType == EVETraitType.TEMPERATURE_SETTING)
                {
                    try
                    {
                        // A typed payload is copied directly; anything else is treated as JSON
                        // text through its ToString.
                        if (data is EVEComponentTemperatureSettingsMqttPayload)
                        {
                            try
                            {
                                EVEComponentTemperatureSettingsMqttPayload temperatureSettings = data as EVEComponentTemperatureSettingsMqttPayload;

                                if (temperatureSettings != null)
                                {
                                    TemperatureSettingsState.ThermostatHumidityAmbient = temperatureSettings.ThermostatHumidityAmbient;
                                    TemperatureSettingsState.ThermostatMode = temperatureSettings.ThermostatMode;
                                    TemperatureSettingsState.ThermostatTemperatureAmbient = temperatureSettings.ThermostatTemperatureAmbient;
                                    TemperatureSettingsState.ThermostatTemperatureSetpoint = temperatureSettings.ThermostatTemperatureSetpoint;
                                    TemperatureSettingsState.ThermostatTemperatureSetpointHigh = temperatureSettings.ThermostatTemperatureSetpointHigh;
                                    TemperatureSettingsState.ThermostatTemperatureSetpointLow = temperatureSettings.ThermostatTemperatureSetpointLow;
                                    result = true;
                                }
                            }
                            catch
                            {

                            }
                        }
                        else
                        {
                            try
                            {
                                // All six fields are copied, so a field missing from the JSON is
                                // stored as whatever the new payload object holds for it, not the
                                // earlier state. JSON text "null" yields null and leaves the
                                // result false. Malformed JSON throws, is swallowed below, and
                                // leaves the state untouched for this trait.
                                EVEComponentTemperatureSettingsMqttPayload temperatureSettings = JsonConvert.DeserializeObject<EVEComponentTemperatureSettingsMqttPayload>(data.ToString());

                                if (temperatureSettings != null)
                                {
                                    TemperatureSettingsState.ThermostatHumidityAmbient = temperatureSettings.ThermostatHumidityAmbient;
                                    TemperatureSettingsState.ThermostatMode = temperatureSettings.ThermostatMode;
                                    TemperatureSettingsState.ThermostatTemperatureAmbient = temperatureSettings.ThermostatTemperatureAmbient;
                                    TemperatureSettingsState.ThermostatTemperatureSetpoint = temperatureSettings.ThermostatTemperatureSetpoint;
                                    TemperatureSettingsState.ThermostatTemperatureSetpointHigh = temperatureSettings.ThermostatTemperatureSetpointHigh;
                                    TemperatureSettingsState.ThermostatTemperatureSetpointLow = temperatureSettings.ThermostatTemperatureSetpointLow;
                                    result = true;
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Calls the string overload once per trait of traitType and overwrites result each time,
        /// so the return reflects only the last trait; no trait of the type gives false. Because
        /// the string overload looks the ID up again, traits sharing an ID are all rewritten once
        /// for each trait that shares it.
        /// </summary>
        public override bool UpdateValue(EVETraitType traitType, object data)
        {
            bool result = false;
            List<EVESmartHomeTrait> traits = Traits.Where(x => x.TraitType == traitType).ToList();

            foreach (EVESmartHomeTrait trait in traits)
            {
                result = UpdateValue(trait.ParameterID, data);
            }

            return result;
        }

        /// <summary>
        /// The shorter overloads fill the ID and topic with empty strings, so several traits added
        /// without them share one ID and topic and UpdateValue then updates them together.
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
        /// Only TEMPERATURE_SETTING creates a trait; any other type is ignored without error.
        /// </summary>
        public override void AddTrait(EVETraitType traitType, string ID, string topic)
        {
            if (traitType == EVETraitType.TEMPERATURE_SETTING)
            {
                Traits.Add(new EveSmartHomeTraitTemperatureSetting
                {
                    ParameterID = ID,
                    Topic = topic
                });
            }
        }

        /// <summary>
        /// The result is empty when the component has no temperature trait. The ContainsKey guards
        /// make several temperature traits produce each key only once. JALROVEX returns the mode as
        /// the enum value; GOOGLE returns it as a lowercase string.
        /// </summary>
        public override Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX)
        {
            // With JALROVEX the mode stays an EVESmartHomeThermostatModesType value, which
            // SetStates takes back directly, so the two round-trip.
            Dictionary<string, dynamic> result = new Dictionary<string, dynamic>();

            foreach (EVESmartHomeTrait trait in Traits)
            {
                if (trait.TraitType == EVETraitType.TEMPERATURE_SETTING)
                {
                    switch (formatType)
                    {
                        case EVEStateFormatType.JALROVEX:
                            {
                                if (!result.ContainsKey("thermostatMode"))
                                {
                                    result.Add("thermostatMode", TemperatureSettingsState.ThermostatMode);
                                }

                                if (!result.ContainsKey("thermostatTemperatureSetpoint"))
                                {
                                    result.Add("thermostatTemperatureSetpoint", TemperatureSettingsState.ThermostatTemperatureSetpoint);
                                }

                                if (!result.ContainsKey("thermostatTemperatureAmbient"))
                                {
                                    result.Add("thermostatTemperatureAmbient", TemperatureSettingsState.ThermostatTemperatureAmbient);
                                }

                                if (!result.ContainsKey("thermostatTemperatureSetpointHigh"))
                                {
                                    result.Add("thermostatTemperatureSetpointHigh", TemperatureSettingsState.ThermostatTemperatureSetpointHigh);
                                }

                                if (!result.ContainsKey("thermostatTemperatureSetpointLow"))
                                {
                                    result.Add("thermostatTemperatureSetpointLow", TemperatureSettingsState.ThermostatTemperatureSetpointLow);
                                }

                                if (!result.ContainsKey("thermostatHumidityAmbient"))
                                {
                                    result.Add("thermostatHumidityAmbient", TemperatureSettingsState.ThermostatHumidityAmbient);
                                }
                            } break;
                        case EVEStateFormatType.GOOGLE:
                            {
                                if (!result.ContainsKey("thermostatMode"))
                                {
                                    // If the mode matches none of these ten cases, no
                                    // thermostatMode key is added, while the other five keys are
                                    // still written. FAN_ONLY maps to "fan-only" with a hyphen,
                                    // the only string here that differs from the lowercased enum
                                    // name; SetStates maps it back.
                                    switch (TemperatureSettingsState.ThermostatMode)
                                    {
                                        case EVESmartHomeThermostatModesType.AUTO:
                                            {
                                                result.Add("thermostatMode", "auto");
                                            } break;
                                        case EVESmartHomeThermostatModesType.COOL:
                                            {
                                                result.Add("thermostatMode", "cool");
                                            } break;
                                        case EVESmartHomeThermostatModesType.DRY:
                                            {
                                                result.Add("thermostatMode", "dry");
                                            } break;
                                        case EVESmartHomeThermostatModesType.ECO:
                                            {
                                                result.Add("thermostatMode", "eco");
                                            } break;
                                        case EVESmartHomeThermostatModesType.FAN_ONLY:
                                            {
                                                result.Add("thermostatMode", "fan-only");
                                            } break;
                                        case EVESmartHomeThermostatModesType.HEAT:
                                            {
                                                result.Add("thermostatMode", "heat");
                                            } break;
                                        case EVESmartHomeThermostatModesType.OFF:
                                            {
                                                result.Add("thermostatMode", "off");
                                            } break;
                                        case EVESmartHomeThermostatModesType.ON:
                                            {
                                                result.Add("thermostatMode", "on");
                                            } break;
                                        case EVESmartHomeThermostatModesType.HEATCOOL:
                                            {
                                                result.Add("thermostatMode", "heatcool");
                                            } break;
                                        case EVESmartHomeThermostatModesType.PURIFIER:
                                            {
                                                result.Add("thermostatMode", "purifier");
                                            } break;
                                    }
                                }

                                if (!result.ContainsKey("thermostatTemperatureSetpoint"))
                                {
                                    result.Add("thermostatTemperatureSetpoint", TemperatureSettingsState.ThermostatTemperatureSetpoint);
                                }

                                if (!result.ContainsKey("thermostatTemperatureAmbient"))
                                {
                                    result.Add("thermostatTemperatureAmbient", TemperatureSettingsState.ThermostatTemperatureAmbient);
                                }

                                if (!result.ContainsKey("thermostatTemperatureSetpointHigh"))
                                {
                                    result.Add("thermostatTemperatureSetpointHigh", TemperatureSettingsState.ThermostatTemperatureSetpointHigh);
                                }

                                if (!result.ContainsKey("thermostatTemperatureSetpointLow"))
                                {
                                    result.Add("thermostatTemperatureSetpointLow", TemperatureSettingsState.ThermostatTemperatureSetpointLow);
                                }

                                if (!result.ContainsKey("thermostatHumidityAmbient"))
                                {
                                    result.Add("thermostatHumidityAmbient", TemperatureSettingsState.ThermostatHumidityAmbient);
                                }
                            } break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Applies only keys it knows and ignores the rest. A value that cannot be converted leaves
        /// that field as it was. Traits are not consulted, so the state is written even when the
        /// component has no temperature trait.
        /// </summary>
        public override void SetStates(Dictionary<string, object> states)
        {
            foreach (KeyValuePair<string, object> state in states)
            {
                switch (state.Key)
                {
                    case "thermostatMode":
                        {
                            // Three attempts in order. First a boxed enum is taken as is. Next
                            // Enum.TryParse on the text, which is case-sensitive and so accepts
                            // names such as "HEAT" or a numeric string, even one no member has.
                            // Last, the lowercase names GetStates writes for GOOGLE. Example:
                            // "Heat" fails TryParse, is lowercased to "heat" below and gives HEAT.
                            if (state.Value is EVESmartHomeThermostatModesType)
                            {
                                TemperatureSettingsState.ThermostatMode = (EVESmartHomeThermostatModesType)state.Value;
                            }
                            else if (Enum.TryParse<EVESmartHomeThermostatModesType>(state.Value.ToString(), out EVESmartHomeThermostatModesType thermostatMode))
                            {
                                TemperatureSettingsState.ThermostatMode = thermostatMode;
                            }
                            else
                            {
                                // Text matching no case leaves the mode unchanged.
                                switch (state.Value.ToString().ToLower())
                                {
                                    case "off":
                                        {
                                            TemperatureSettingsState.ThermostatMode = EVESmartHomeThermostatModesType.OFF;
                                        } break;
                                    case "heat":
                                        {
                                            TemperatureSettingsState.ThermostatMode = EVESmartHomeThermostatModesType.HEAT;
                                        } break;
                                    case "cool":
                                        {
                                            TemperatureSettingsState.ThermostatMode = EVESmartHomeThermostatModesType.COOL;
                                        } break;
                                    case "on":
                                        {
                                            TemperatureSettingsState.ThermostatMode = EVESmartHomeThermostatModesType.ON;
                                        } break;
                                    case "heatcool":
                                        {
                                            TemperatureSettingsState.ThermostatMode = EVESmartHomeThermostatModesType.HEATCOOL;
                                        } break;
                                    case "auto":
                                        {
                                            TemperatureSettingsState.ThermostatMode = EVESmartHomeThermostatModesType.AUTO;
                                        } break;
                                    case "fan-only":
                                        {
                                            TemperatureSettingsState.ThermostatMode = EVESmartHomeThermostatModesType.FAN_ONLY;
                                        } break;
                                    case "purifier":
                                        {
                                            TemperatureSettingsState.ThermostatMode = EVESmartHomeThermostatModesType.PURIFIER;
                                        } break;
                                    case "eco":
                                        {
                                            TemperatureSettingsState.ThermostatMode = EVESmartHomeThermostatModesType.ECO;
                                        } break;
                                    case "dry":
                                        {
                                            TemperatureSettingsState.ThermostatMode = EVESmartHomeThermostatModesType.DRY;
                                        } break;
                                }
                            }
                        } break;
                    case "thermostatTemperatureSetpoint":
                        {
                            // A boxed float is taken as is. Other types, such as a boxed double or
                            // a string, go through float.TryParse on their text. Both ToString and
                            // TryParse use the current culture. Example: a double 21.5 becomes the
                            // text "21.5" and then 21.5f under a culture with a dot separator.
                            // Text that does not parse is ignored.
                            if (state.Value is float)
                            {
                                TemperatureSettingsState.ThermostatTemperatureSetpoint = (float)state.Value;
                            }
                            else if (float.TryParse(state.Value.ToString(), out float thermostatTemperatureSetpoint))
                            {
                                TemperatureSettingsState.ThermostatTemperatureSetpoint = thermostatTemperatureSetpoint;
                            }
                        } break;
                    case "thermostatTemperatureAmbient":
                        {
                            if (state.Value is float)
                            {
                                TemperatureSettingsState.ThermostatTemperatureAmbient = (float)state.Value;
                            }
                            else if (float.TryParse(state.Value.ToString(), out float thermostatTemperatureAmbient))
                            {
                                TemperatureSettingsState.ThermostatTemperatureAmbient = thermostatTemperatureAmbient;
                            }
                        } break;
                    // Each key is stored on its own with no comparison against the other
                    // setpoints, so a dictionary can leave Low above High.
                    case "thermostatTemperatureSetpointHigh":
                        {
                            if (state.Value is float)
                            {
                                TemperatureSettingsState.ThermostatTemperatureSetpointHigh = (float)state.Value;
                            }
                            else if (float.TryParse(state.Value.ToString(), out float thermostatTemperatureSetpointHigh))
                            {
                                TemperatureSettingsState.ThermostatTemperatureSetpointHigh = thermostatTemperatureSetpointHigh;
                            }
                        } break;
                    case "thermostatTemperatureSetpointLow":
                        {
                            if (state.Value is float)
                            {
                                TemperatureSettingsState.ThermostatTemperatureSetpointLow = (float)state.Value;
                            }
                            else if (float.TryParse(state.Value.ToString(), out float thermostatTemperatureSetpointLow))
                            {
                                TemperatureSettingsState.ThermostatTemperatureSetpointLow = thermostatTemperatureSetpointLow;
                            }
                        } break;
                    // Humidity takes the same float path as the temperatures, and no range is
                    // checked, so any parsed value is stored.
                    case "thermostatHumidityAmbient":
                        {
                            if (state.Value is float)
                            {
                                TemperatureSettingsState.ThermostatHumidityAmbient = (float)state.Value;
                            }
                            else if (float.TryParse(state.Value.ToString(), out float thermostatHumidityAmbient))
                            {
                                TemperatureSettingsState.ThermostatHumidityAmbient = thermostatHumidityAmbient;
                            }
                        } break;
                }
            }
        }

        public override string UUID { get; set; } = "";

        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.THERMOSTAT;

        public override string ParameterID { get; set; } = "";

        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();

        public override EVEComponentName Name { get; set; } = new EVEComponentName();

        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();

        /// <summary>
        /// The property is get-only, so the list instance cannot be replaced, but its contents can
        /// change; AddTrait appends to it.
        /// </summary>
        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();

        /// <summary>
        /// The one state every trait shares, serialized under temperatureSettingsStateValue.
        /// GetStates and SetStates do not use that name; they use the individual field keys.
        /// </summary>
        [JsonProperty(PropertyName = "temperatureSettingsStateValue")]
        public TemperatureSettingsState TemperatureSettingsState { get; set; } = new TemperatureSettingsState();
    }
}
