/*
 * Keeps a sprinkler's run state (running, paused, active zones) and moves it between MQTT
 * messages, incoming topic data and state dictionaries. Incoming values go through UpdateValue,
 * which changes the shared StartStopState only for START_STOP traits. UpdateMqtt calls UpdateValue
 * first and builds an outgoing message only when something changed. UpdateTraitByTopic handles
 * inbound messages by topic and writes straight into the same state. GetStates and SetStates save
 * and restore that state under the "startStopValue" key, or flatten it into separate fields for
 * the GOOGLE format.
 */
using jalrovex.SDK.EVE.MQTT;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentSprinkler : EVEComponentBase
    {
        public override string UUID { get; set; } = "";
        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.SPRINKLER;
        public override string ParameterID { get; set; } = "";
        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();
        public override EVEComponentName Name { get; set; } = new EVEComponentName();
        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();
        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();

        [JsonProperty("startStopValue")]
        public StartStopState StartStopState {get;set;} = new StartStopState();

        /// <summary>
        /// Applies data through UpdateValue, then publishes to the first trait whose ParameterID
        /// matches. Returns null when nothing changed or no trait has that ID.
        /// </summary>
        public override MqttMessage UpdateMqtt(string parameterID, object data)
        {
            if (UpdateValue(parameterID, data))
            {
                List<EVESmartHomeTrait> matches = Traits.Where(x => x.ParameterID == parameterID).ToList();
                if (matches.Count > 0)
                {
                    // The payload is built from the whole current state, not from data. A plain
                    // "true" therefore goes out with the existing zones and paused flag alongside
                    // it.
                    EVEComponentStartStopMqttPayload parameterValue = new EVEComponentStartStopMqttPayload()
                    {
                        ActiveZones = StartStopState.ActiveZones,
                        isPaused = StartStopState.ISPaused,
                        isRunning = StartStopState.ISRunning

                    };
                    // Only the first matching trait's topic gets a message, even when several
                    // traits share the ID.
                    MqttMessage mqttMessage = new MqttMessage()
                    {
                        Payload = parameterValue.ToByteArray(),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = matches.First().Topic
                    };
                    return mqttMessage;
                }
                else
                {
                    // UpdateValue falls back to matching by topic. If the change came through that
                    // path, no trait matches by ID here, so the state has changed but null is
                    // returned.
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same as the ID overload, but both the update and the topic lookup select traits by type.
        /// </summary>
        public override MqttMessage UpdateMqtt(EVETraitType traitType, object data)
        {
            if (UpdateValue(traitType, data))
            {
                List<EVESmartHomeTrait> matches = Traits.Where(x => x.TraitType == traitType).ToList();
                if (matches.Count > 0)
                {
                    EVEComponentStartStopMqttPayload parameterValue = new EVEComponentStartStopMqttPayload()
                    {
                        ActiveZones = StartStopState.ActiveZones,
                        isPaused = StartStopState.ISPaused,
                        isRunning = StartStopState.ISRunning

                    };
                    MqttMessage mqttMessage = new MqttMessage()
                    {
                        Payload = parameterValue.ToByteArray(),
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
        /// Handles an inbound message by topic. It stops at the first trait whose Topic matches and
        /// whose data can be used, and returns that trait's ID and type with the parsed payload.
        /// </summary>
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            foreach (EVESmartHomeTrait trait in Traits)
            {
                if(trait.Topic == topic)
                {
                    // An already-typed payload is copied into state without going through JSON.
                    if(data is EVEComponentStartStopMqttPayload)
                    {
                        try
                        {
                            EVEComponentStartStopMqttPayload parsedPayload = data as EVEComponentStartStopMqttPayload;
                            if (parsedPayload != null)
                            {
                                StartStopState.ActiveZones = parsedPayload.ActiveZones;
                                StartStopState.ISRunning = parsedPayload.isRunning;
                                StartStopState.ISPaused = parsedPayload.isPaused;
                            }

                            UpdateTraitInfo updateTrait = new UpdateTraitInfo()
                            {
                                ID = trait.ParameterID,
                                TraitType = trait.TraitType,
                                Value = parsedPayload
                            };
                            return updateTrait;
                        }
                        catch
                        {
                            // If this trait fails, the loop moves on so a later trait with the
                            // same topic can still be tried.
                            continue;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Any other data is read as JSON text. If the JSON is "null",
                            // parsedPayload is null: state stays as it was, but an UpdateTraitInfo
                            // with a null Value is still returned. Malformed JSON is swallowed,
                            // and the loop continues.
                            EVEComponentStartStopMqttPayload parsedPayload = JsonConvert.DeserializeObject<EVEComponentStartStopMqttPayload>(data.ToString());
                            if (parsedPayload != null)
                            {
                                StartStopState.ActiveZones = parsedPayload.ActiveZones;
                                StartStopState.ISRunning = parsedPayload.isRunning;
                                StartStopState.ISPaused = parsedPayload.isPaused;
                            }

                            UpdateTraitInfo updateTrait = new UpdateTraitInfo()
                            {
                                ID = trait.ParameterID,
                                TraitType = trait.TraitType,
                                Value = parsedPayload
                            };
                            return updateTrait;
                        }
                        catch
                        {
                        }
                    }
                }
            }
            // Reached when no trait has this topic or every matching attempt threw.
            return null;
        }

        /// <summary>
        /// Returns true if at least one START_STOP trait took the data. Accepted forms are a
        /// payload object (all three fields), a boolean or boolean text (only ISRunning), or
        /// payload JSON text (all three fields).
        /// </summary>
        public override bool UpdateValue(string parameterID, object data)
        {
            bool hasChanged = false;
            List<EVESmartHomeTrait> matches = Traits.Where(x => x.ParameterID == parameterID).ToList();
            if(matches.Count == 0)
            {
                // Falls back to matching by topic, so callers can pass either a parameter ID or a
                // topic.
                matches = Traits.Where(x => x.Topic == parameterID).ToList();
            }
            foreach (EVESmartHomeTrait trait in matches)
            {
                // Traits of any other type are skipped, so data aimed only at them leaves
                // hasChanged false.
                if (trait.TraitType == EVETraitType.START_STOP)
                {
                    if(data is EVEComponentStartStopMqttPayload)
                    {
                        try
                        {
                            EVEComponentStartStopMqttPayload parsedPayload = data as EVEComponentStartStopMqttPayload;
                            if (parsedPayload != null)
                            {
                                StartStopState.ActiveZones = parsedPayload.ActiveZones;
                                StartStopState.ISRunning = parsedPayload.isRunning;
                                StartStopState.ISPaused = parsedPayload.isPaused;
                                hasChanged = true;
                            }
                            // Skips the text and JSON attempts below once a payload object has
                            // been handled.
                            continue;
                        }
                        catch
                        {
                            continue;
                        }
                    }
                    bool result;
                    // For example, "True" or "false" parses case-insensitively and sets only
                    // ISRunning. ActiveZones and ISPaused keep their old values.
                    if (bool.TryParse(data.ToString(), out result))
                    {
                        StartStopState.ISRunning = result;
                        hasChanged = true;
                        continue;
                    }

                    if(data is bool)
                    {
                        StartStopState.ISRunning = (bool)data;
                        hasChanged = true;
                    }
                    else
                    {
                        try
                        {
                            // For example, {"isRunning":true,...} replaces all three fields. Text
                            // that is neither boolean nor valid JSON is swallowed and leaves
                            // hasChanged unchanged.
                            EVEComponentStartStopMqttPayload parsedPayload = JsonConvert.DeserializeObject<EVEComponentStartStopMqttPayload>(data.ToString());
                            if (parsedPayload != null)
                            {
                                StartStopState.ActiveZones = parsedPayload.ActiveZones;
                                StartStopState.ISRunning = parsedPayload.isRunning;
                                StartStopState.ISPaused = parsedPayload.isPaused;
                                hasChanged = true;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return hasChanged;
        }

        /// <summary>
        /// hasChanged is overwritten on each pass, so the result reflects only the last matching
        /// trait. Each pass routes by ParameterID, which can reach every trait sharing that ID.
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
        /// Only START_STOP creates a trait; any other type is ignored with no error. The shorter
        /// overloads pass empty ID and topic strings.
        /// </summary>
        public override void AddTrait(EVETraitType traitType, string ID, string topic)
        {
            if (traitType == EVETraitType.START_STOP)
            {
                Traits.Add(new EveSmartHomeTraitStartStop()
                {
                    ParameterID = ID,
                    Topic = topic
                });
            }
        }

        /// <summary>
        /// Builds a key/value snapshot of the state, or an empty dictionary when there are no
        /// START_STOP traits. The ContainsKey checks stop Dictionary.Add from throwing when several
        /// START_STOP traits write the same keys.
        /// </summary>
        public override Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX)
        {
            Dictionary<string, object> states = new Dictionary<string, object>();
            foreach (EVESmartHomeTrait trait in Traits)
            {
                if(trait.TraitType == EVETraitType.START_STOP)
                {
                    switch (formatType)
                    {
                        case EVEStateFormatType.JALROVEX:
                            // The JALROVEX form stores the whole state as one JSON string.
                            // SetStates reads that back, so the two round-trip.
                            if (!states.ContainsKey("startStopValue") && StartStopState != null)
                            {
                                states.Add("startStopValue", JsonConvert.SerializeObject(StartStopState));
                            }
                            break;
                        case EVEStateFormatType.GOOGLE:
                            if (!states.ContainsKey("isRunning"))
                            {
                                states.Add("isRunning", StartStopState.ISRunning);
                            }
                            if (!states.ContainsKey("isPaused"))
                            {
                                states.Add("isPaused", StartStopState.ISPaused);
                            }
                            // activeZones is left out when the list is empty, so GOOGLE consumers
                            // see it only when zones are running.
                            if (!states.ContainsKey("activeZones") && StartStopState.ActiveZones.Count > 0)
                            {
                                states.Add("activeZones", StartStopState.ActiveZones);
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
        /// Restores state from "startStopValue", given either as JSON text or as a StartStopState
        /// instance. Null values, other keys and unparsable JSON are ignored, and the current state
        /// is kept in those cases.
        /// </summary>
        public override void SetStates(Dictionary<string, object> states)
        {
            foreach(KeyValuePair<string, object> state in states)
            {
                if (state.Value != null)
                {
                    if (state.Key == "startStopValue")
                    {
                        try
                        {
                            if (state.Value is string)
                            {
                                StartStopState = JsonConvert.DeserializeObject<StartStopState>(state.Value.ToString());
                            }
                            else if (state.Value is StartStopState)
                            {
                                StartStopState = state.Value as StartStopState;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
    }
}
