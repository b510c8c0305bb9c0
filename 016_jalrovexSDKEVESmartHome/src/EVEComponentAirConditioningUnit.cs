/*
 * Models an air-conditioning unit whose state is a power flag, a fan speed setting and a set of
 * temperature settings, kept in three JSON-named properties. Traits are registered with AddTrait,
 * each pairing a trait type with a parameter ID and an MQTT topic, and they must exist before any
 * update can match. Incoming data reaches the state through UpdateValue, which finds traits by ID
 * (falling back to topic) or by type, then parses the data according to the trait type. UpdateMqtt
 * and UpdateTraitByTopic call UpdateValue first, and only on success build an outgoing MQTT
 * message or an UpdateTraitInfo describing the change.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using jalrovex.SDK.EVE.MQTT;
using Newtonsoft.Json;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentAirConditioningUnit : EVEComponentBase
    {
        public override string UUID { get; set; } = "";
        public override EVEComponentType ComponentType { get; set; }
        public override string ParameterID { get; set; } = "";
        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();
        public override EVEComponentName Name { get; set; } = new EVEComponentName();
        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();
        /// <summary>
        /// The list itself cannot be replaced, only filled, and AddTrait is the member here that
        /// adds to it. Every lookup below searches it in insertion order, so where a single topic
        /// is taken, the first added trait wins.
        /// </summary>
        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();


        /// <summary>
        /// Serialized under temperatureSettingsStateValue. TEMPERATURE_SETTING updates copy fields
        /// into this instance rather than replacing it, so references held elsewhere see the new
        /// values.
        /// </summary>
        [JsonProperty(PropertyName = "temperatureSettingsStateValue")]
        public TemperatureSettingsState TemperatureSettingsState { get; set; } = new TemperatureSettingsState();

        /// <summary>
        /// Serialized under fanSpeedStateValue. FAN_SPEED updates change only its
        /// CurrentFanSpeedSetting, in place.
        /// </summary>
        [JsonProperty(PropertyName = "fanSpeedStateValue")]
        public FanSpeedState FanSpeedState { get; set; } = new FanSpeedState();



        /// <summary>
        /// Serialized under powerValue and written only by ON_OFF updates; it starts false.
        /// </summary>
        [JsonProperty(PropertyName = "powerValue")]
        public bool PowerValue { get; set; }


        /// <summary>
        /// A message is built only when UpdateValue returns true.
        /// </summary>
        public override EVE.MQTT.MqttMessage UpdateMqtt(string parameterID, object data)
        {
            // The state change comes first; an update that fails or matches no trait yields null
            // and no message.
            var b = UpdateValue(parameterID, data);
            if (b)
            {
                // The topic is looked up by ParameterID alone, while UpdateValue also falls back
                // to matching topics. So for a trait with ID p1 and topic t1, UpdateMqtt("t1",
                // "true") sets PowerValue to true yet returns null.
                var ts = Traits.Where(x => x.ParameterID == parameterID).ToList();
                if (ts.Count > 0)
                {
                    // The payload is the caller's data as UTF-8 text, not the parsed state: a bool
                    // true is sent as True, and a payload object as whatever its ToString returns.
                    // Delivery is at least once, the message is not retained, and only the first
                    // matching trait's topic is used.
                    return new MQTT.MqttMessage()
                    {
                        Payload = Encoding.UTF8.GetBytes(data.ToString()),
                        QualityOfServiceLevel = MQTT.MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = ts.First().Topic,
                    };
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
        /// Same flow, keyed by trait type: the state is updated through every trait of that type,
        /// and the message goes to the first such trait's topic.
        /// </summary>
        public override EVE.MQTT.MqttMessage UpdateMqtt(EVETraitType traitType, object data)
        {
            var b = UpdateValue(traitType, data);
            if (b)
            {
                var ts = Traits.Where(x => x.TraitType == traitType).ToList();
                if (ts.Count > 0)
                {
                    return new MQTT.MqttMessage()
                    {
                        Payload = Encoding.UTF8.GetBytes(data.ToString()),
                        QualityOfServiceLevel = MQTT.MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = ts.First().Topic,
                    };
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
        /// Value is the data as received, with the ID and trait type of the updated trait.
        /// </summary>
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            // Traits are scanned in list order. The first one whose topic equals the given topic
            // and whose update succeeds decides the result; if none succeeds, the method returns
            // null.
            foreach (var t in Traits)
            {
                if (t.Topic == topic)
                {
                    // The update is applied by trait type, so data arriving on one ON_OFF topic
                    // also goes through every other ON_OFF trait registered here.
                    if (UpdateValue(t.TraitType, data))
                    {
                        var info = new UpdateTraitInfo();
                        info.ID = t.ParameterID;
                        info.TraitType = t.TraitType;
                        object value = data;
                        info.Value = value;
                        return info;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Passing null as the type filter lets every matched trait, of any type, be updated.
        /// </summary>
        public override bool UpdateValue(string parameterID, object data)
        {
            return UpdateValue(parameterID, data, null);
        }

        /// <summary>
        /// As UpdateValue(parameterID, data); with traitType, only the traits of that type are
        /// updated.
        /// </summary>
        private bool UpdateValue(string parameterID, object data, EVETraitType? traitType)
        {
            bool re = false;

            // Traits are matched by ParameterID first, and the topic is tried only if no ID
            // matches. An ID match therefore hides any trait whose topic happens to equal the same
            // string.
            var ts = Traits.Where(x => x.ParameterID == parameterID).ToList();
            if (ts.Count == 0)
            {
                ts = Traits.Where(x => x.Topic == parameterID).ToList();
            }
            // Every matched trait is processed, and re becomes true if any one of them applies the
            // data; later failures do not reset it.
            foreach (var t in ts)
            {
                // With a filter, traits of other types that share the ID or topic are skipped.
                if (traitType != null && t.TraitType != traitType)
                {
                    continue;
                }
                switch (t.TraitType)
                {
                    // Parsing is tried in this order: bool text such as true or False, then the
                    // strings 1 and 0, then an EVEComponentOnOffMqttPayload object, then JSON for
                    // that payload type. For example, an int 1 becomes "1" and sets PowerValue to
                    // true, while "yes" reaches the JSON step.
                    case EVETraitType.ON_OFF:
                        try
                        {
                            if (bool.TryParse(data.ToString(), out var result))
                            {
                                PowerValue = result;

                                re = true;
                            }
                            else if (data.ToString() == "1")
                            {
                                PowerValue = true;
                                re = true;
                            }
                            else if (data.ToString() == "0")
                            {
                                PowerValue = false;
                                re = true;
                            }
                            else if (data is EVEComponentOnOffMqttPayload)
                            {
                                // Power is set from a payload object or JSON here.
                                PowerValue = (data as EVEComponentOnOffMqttPayload).On;
                                re = true;
                            }
                            else
                            {
                                // Text that is not valid JSON makes this throw, and the catch
                                // below absorbs it. JSON null returns null and leaves PowerValue
                                // unchanged.
                                var v = JsonConvert.DeserializeObject<EVEComponentOnOffMqttPayload>(data.ToString());
                                if (v != null)
                                {
                                    PowerValue = v.On;
                                    re = true;
                                }
                            }
                            break;
                        }
                        catch
                        {
                            // Any exception, including the one thrown when data is null and
                            // ToString cannot be called, leaves this trait unapplied and re as it
                            // was.
                            break;
                        }
                    case EVETraitType.FAN_SPEED:
                        try
                        {
                            // Fan speed is applied in both branches.
                            if (data is EVEComponentFanSpeedMqttPayload)
                            {
                                // Only CurrentFanSpeedSetting is copied from the payload object.
                                FanSpeedState.CurrentFanSpeedSetting = (data as EVEComponentFanSpeedMqttPayload).CurrentFanSpeedSetting;
                                re = true;
                            }
                            else
                            {
                                // Any other input is read as JSON for the fan-speed payload.
                                // Invalid JSON throws into the catch below, and JSON null changes
                                // nothing.
                                var v = JsonConvert.DeserializeObject<EVEComponentFanSpeedMqttPayload>(data.ToString());
                                if (v != null)
                                {
                                    FanSpeedState.CurrentFanSpeedSetting = v.CurrentFanSpeedSetting;
                                    re = true;
                                }
                            }
                            break;
                        }
                        catch
                        {
                            break;
                        }
                    case EVETraitType.TEMPERATURE_SETTING:
                        try
                        {
                            // A typed payload copies its six fields (humidity, mode, ambient
                            // temperature and the three setpoints) onto the existing
                            // TemperatureSettingsState.
                            if (data is EVEComponentTemperatureSettingsMqttPayload)
                            {
                                // The break inside this inner try leaves the switch directly, so
                                // the outer break below is reached only from the JSON branch.
                                try
                                {
                                    var temperatureSettings = data as EVEComponentTemperatureSettingsMqttPayload;
                                    if (temperatureSettings != null)
                                    {
                                        TemperatureSettingsState.ThermostatHumidityAmbient = temperatureSettings.ThermostatHumidityAmbient;
                                        TemperatureSettingsState.ThermostatMode = temperatureSettings.ThermostatMode;
                                        TemperatureSettingsState.ThermostatTemperatureAmbient = temperatureSettings.ThermostatTemperatureAmbient;
                                        TemperatureSettingsState.ThermostatTemperatureSetpoint = temperatureSettings.ThermostatTemperatureSetpoint;
                                        TemperatureSettingsState.ThermostatTemperatureSetpointHigh = temperatureSettings.ThermostatTemperatureSetpointHigh;
                                        TemperatureSettingsState.ThermostatTemperatureSetpointLow = temperatureSettings.ThermostatTemperatureSetpointLow;
                                        re = true;
                                    }
                                    break;
                                }
                                catch
                                {
                                    break;
                                }
                            }
                            else
                            {
                                // Other input is parsed as JSON into the same payload type and
                                // copied field by field; a null result leaves the state untouched.
                                var v = JsonConvert.DeserializeObject<EVEComponentTemperatureSettingsMqttPayload>(data.ToString());
                                if (v != null)
                                {
                                    TemperatureSettingsState.ThermostatHumidityAmbient = v.ThermostatHumidityAmbient;
                                    TemperatureSettingsState.ThermostatMode = v.ThermostatMode;
                                    TemperatureSettingsState.ThermostatTemperatureAmbient = v.ThermostatTemperatureAmbient;
                                    TemperatureSettingsState.ThermostatTemperatureSetpoint = v.ThermostatTemperatureSetpoint;
                                    TemperatureSettingsState.ThermostatTemperatureSetpointHigh = v.ThermostatTemperatureSetpointHigh;
                                    TemperatureSettingsState.ThermostatTemperatureSetpointLow = v.ThermostatTemperatureSetpointLow;
                                    re = true;
                                }
                            }
                            break;
                        }
                        catch
                        {
                            break;
                        }
                }
            }
            // True when at least one matched trait took the data. MODES and TOGGLES traits have no
            // case in the switch, so they never set it.
            return re;
        }

        /// <summary>
        /// Each trait of the type calls the private overload with its own ParameterID and the type
        /// as filter. Because re is overwritten each time, the result reflects only the last trait
        /// processed, and it is false when no trait has that type.
        /// </summary>
        public override bool UpdateValue(EVETraitType traitType, object data)
        {
            bool re = false;
            var ts = Traits.Where(x => x.TraitType == traitType).ToList();
            foreach (var t in ts)
            {
                // Traits of this type that share a ParameterID are each found again on every pass,
                // so the same data can be applied to them more than once.
                re = UpdateValue(t.ParameterID, data, traitType);

            }
            return re;
        }

        public override void AddTrait(EVETraitType traitType)
        {
            // An empty ID and topic are passed on, so such a trait is matched only by type or by
            // an empty string.
            AddTrait(traitType, "");
        }

        public override void AddTrait(EVETraitType traitType, string ID)
        {
            AddTrait(traitType, ID, "");
        }

        /// <summary>
        /// Each call appends a new trait of the class for that type, with no check for an existing
        /// ID or topic, so duplicates accumulate. Types without a case here are ignored silently.
        /// </summary>
        public override void AddTrait(EVETraitType traitType, string ID, string topic)
        {
            switch (traitType)
            {
                case EVETraitType.FAN_SPEED:
                    Traits.Add(new EveSmartHomeTraitFanSpeed() { ParameterID = ID, Topic = topic });
                    break;
                case EVETraitType.MODES:
                    Traits.Add(new EveSmartHomeTraitModes() { ParameterID = ID, Topic = topic });
                    break;
                case EVETraitType.ON_OFF:
                    Traits.Add(new EveSmartHomeTraitOnOff() { ParameterID = ID, Topic = topic });
                    break;
                case EVETraitType.TEMPERATURE_SETTING:
                    Traits.Add(new EveSmartHomeTraitTemperatureSetting() { ParameterID = ID, Topic = topic });
                    break;
                case EVETraitType.TOGGLES:
                    Traits.Add(new EveSmartHomeTraitToggles() { ParameterID = ID, Topic = topic });
                    break;
            }
        }

        public override Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX)
        {
            Dictionary<string, object> re = new Dictionary<string, object>();
            foreach (var t in Traits)
            {
            }

            return re;
        }

        public override void SetStates(Dictionary<string, object> states)
        {
            foreach (var s in states)
            {

            }
        }
    }
}
