/*
 * Holds a valve's open state as a list of OpenState entries and keeps it in step with MQTT
 * payloads and state dictionaries. Incoming data is either an EVEComponentOpenCloseMqttPayload or
 * its JSON text, and it replaces the whole list when it carries one. UpdateValue does this for
 * OPEN_CLOSE traits found by ID or topic; UpdateTraitByTopic does it itself for the first trait on
 * a topic. UpdateMqtt then publishes the full current list to the first matching trait's topic.
 * GetStates writes the list either as one JSON string that SetStates reads back, or in a GOOGLE
 * shape that SetStates does not read.
 */
using jalrovex.SDK.EVE.MQTT;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentValve : EVEComponentBase
    {
        public EVEComponentValve() : base()
        {
        }
        /// <summary>
        /// Both UpdateMqtt overloads publish the whole current OpenState list, not the incoming
        /// data. The ParameterID lookup here skips the topic fallback that UpdateValue uses, so
        /// data matched only by topic updates the state but returns null.
        /// </summary>
        public override MqttMessage UpdateMqtt(string parameterID, object data)
        {
            if (UpdateValue(parameterID, data))
            {
                List<EVESmartHomeTrait> traitInfos = Traits.Where(x => x.ParameterID == parameterID).ToList();

                if (traitInfos.Count > 0)
                {
                    MqttMessage message = new MqttMessage()
                    {
                        Payload = new EVEComponentOpenCloseMqttPayload()
                        {
                            OpenState = OpenState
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
        /// Success depends on the last trait of traitType, because UpdateValue(traitType) keeps
        /// only that result; the message goes to the first trait's topic.
        /// </summary>
        public override MqttMessage UpdateMqtt(EVETraitType traitType, object data)
        {
            if (UpdateValue(traitType, data))
            {
                List<EVESmartHomeTrait> traitInfos = Traits.Where(x => x.TraitType == traitType).ToList();

                if (traitInfos.Count > 0)
                {
                    MqttMessage message = new MqttMessage()
                    {
                        Payload = new EVEComponentOpenCloseMqttPayload()
                        {
                            OpenState = OpenState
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
        /// This method neither calls UpdateValue nor checks the trait type; the first trait whose
        /// topic matches takes the data. A payload whose OpenState is null keeps the stored list
        /// but is still returned as Value. JSON text "null" returns a record with a null Value.
        /// When deserializing throws, the next trait with the same topic is tried, and null means
        /// none could take the data.
        /// </summary>
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            foreach (EVESmartHomeTrait trait in Traits)
            {
                if (trait.Topic == topic)
                {
                    if (data is EVEComponentOpenCloseMqttPayload)
                    {
                        try
                        {
                            EVEComponentOpenCloseMqttPayload temp = data as EVEComponentOpenCloseMqttPayload;

                            if (temp != null)
                            {
                                if (temp.OpenState != null)
                                {
                                    // An empty list is not null, so it replaces the stored one;
                                    // only a missing list keeps the old state.
                                    OpenState = temp.OpenState;
                                }
                            }
                            
                            return new UpdateTraitInfo()
                            {
                                ID = trait.ParameterID,
                                TraitType = trait.TraitType,
                                Value = temp
                            };
                        }
                        catch
                        {
                            continue;
                        }
                    }
                    else
                    {
                        try
                        {
                            EVEComponentOpenCloseMqttPayload temp = JsonConvert.DeserializeObject<EVEComponentOpenCloseMqttPayload>(data.ToString());

                            if (temp != null)
                            {
                                if (temp.OpenState != null)
                                {
                                    OpenState = temp.OpenState;
                                }
                            }

                            return new UpdateTraitInfo()
                            {
                                ID = trait.ParameterID,
                                TraitType = trait.TraitType,
                                Value = temp
                            };
                        }
                        catch
                        {

                        }

                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Traits are looked up by ParameterID, and by topic when no ID matches. For each
        /// OPEN_CLOSE trait a non-null payload counts as success even without a list, so true does
        /// not mean the state changed. Null data throws at ToString, the catch swallows it, and the
        /// result is false.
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
                if (trait.TraitType == EVETraitType.OPEN_CLOSE)
                {
                    if (data is EVEComponentOpenCloseMqttPayload)
                    {
                        try
                        {
                            EVEComponentOpenCloseMqttPayload temp = data as EVEComponentOpenCloseMqttPayload;

                            if (temp != null)
                            {
                                if (temp.OpenState != null)
                                {
                                    OpenState = temp.OpenState;
                                }
                                result = true;
                            }
                            continue;
                        }
                        catch
                        {
                            continue;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Malformed JSON is swallowed and leaves both the list and result as
                            // they were.
                            EVEComponentOpenCloseMqttPayload temp = JsonConvert.DeserializeObject<EVEComponentOpenCloseMqttPayload>(data.ToString());

                            if (temp != null)
                            {
                                if (temp.OpenState != null)
                                {
                                    OpenState = temp.OpenState;
                                }
                                result = true;
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Calls the string overload for each trait of the type and keeps only the last result;
        /// with no such trait it returns false.
        /// </summary>
        public override bool UpdateValue(EVETraitType traitType, object data)
        {
            bool result = false;
            List<EVESmartHomeTrait> traits = Traits.Where(x => x.TraitType == traitType).ToList();

            foreach (EVESmartHomeTrait trait in traits)
            {
                result = UpdateValue( trait.ParameterID, data);
            }

            return result;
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
        /// Only OPEN_CLOSE creates a trait; other types are ignored. The shorter overloads pass
        /// empty strings for the ID and topic.
        /// </summary>
        public override void AddTrait(EVETraitType traitType, string ID, string topic)
        {
            if (traitType == EVETraitType.OPEN_CLOSE)
            {
                Traits.Add(new EveSmartHomeTraitOpenClose
                {
                    ParameterID = ID,
                    Topic = topic
                });
            }
        }

        public override Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX)
        {
            Dictionary<string, dynamic> result = new Dictionary<string, dynamic>();

            foreach (EVESmartHomeTrait trait in Traits)
            {
                if (trait.TraitType == EVETraitType.OPEN_CLOSE)
                {
                    switch (formatType)
                    {
                        case EVEStateFormatType.JALROVEX:
                            {
                                // JALROVEX stores the whole list as one JSON string under the key
                                // that SetStates reads back, so GetStates and SetStates
                                // round-trip.
                                if (!result.ContainsKey("openStateValue"))
                                {
                                    // A null list, such as one left by SetStates reading JSON
                                    // null, writes no key.
                                    if (OpenState != null)
                                    {
                                        result.Add("openStateValue", JsonConvert.SerializeObject(OpenState));
                                    }
                                }
                            }
                            break;
                        case EVEStateFormatType.GOOGLE:
                            {
                                // This guard checks "openState" and "openPercent", the keys written
                                // for several entries and for a single entry, so a second trait
                                // adds nothing. An empty list writes nothing.
                                if (!result.ContainsKey("openState") && !result.ContainsKey("openPercent"))
                                {
                                    if (OpenState != null)
                                    {
                                        if (OpenState != null)
                                        {
                                            // With a single entry, openPercent is written plainly,
                                            // plus openDirection as the enum name, left out when
                                            // it is UNKNOWN.
                                            if (OpenState.Count == 1)
                                            {
                                                result.Add("openPercent", OpenState.First().OpenPercent);
                                                if (OpenState.First().OpenDirection != OpenDirectionType.UNKNOWN)
                                                {
                                                    result.Add("openDirection", OpenState.First().OpenDirection.ToString());
                                                }
                                            }
                                            else if (OpenState.Count > 1)
                                            {
                                                // With several entries, a JSON array is built as
                                                // text from each entry's ToJSON and the trailing
                                                // comma is cut before closing. Example with entries
                                                // a and b: "[a,b," becomes "[a,b]". The stored value
                                                // is a string, not a list.
                                                string value = "[";
                                                foreach (OpenState openState in OpenState)
                                                {
                                                    value += openState.ToJSON() + ",";
                                                }
                                                if (OpenState.Count > 0)
                                                {
                                                    value = value.Substring(0, value.Length - 1);
                                                }
                                                value += "]";

                                                result.Add("openState", value);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads only openStateValue, the key JALROVEX GetStates writes; GOOGLE keys and null
        /// values are ignored. A string is parsed as a JSON list: malformed JSON keeps the old
        /// list, and JSON null sets it to null. A List&lt;OpenState&gt; is stored as the same
        /// object, so caller and component share it. Any other type, such as a parsed JSON array
        /// object, is ignored.
        /// </summary>
        public override void SetStates(Dictionary<string, object> states)
        {
            foreach (KeyValuePair<string, object> state in states)
            {
                if (state.Value != null)
                {
                    switch (state.Key)
                    {
                        case "openStateValue":
                            {
                                try
                                {
                                    if (state.Value is string)
                                    {
                                        OpenState = JsonConvert.DeserializeObject<List<OpenState>>(state.Value.ToString());
                                    }
                                    else if (state.Value is List<OpenState>)
                                    {
                                        OpenState = state.Value as List<OpenState>;
                                    }
                                }
                                catch
                                {

                                }
                            } break;
                    }
                }
            }
        }

        public override string UUID { get; set; } = "";

        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.VALVE;

        public override string ParameterID { get; set; } = "";

        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();

        public override EVEComponentName Name { get; set; } = new EVEComponentName();

        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();

        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();

        /// <summary>
        /// Serialized under the same name GetStates uses for JALROVEX, so both forms carry the list
        /// under one key.
        /// </summary>
        [JsonProperty("openStateValue")]
        public List<OpenState> OpenState { get; set; } = new List<OpenState>();
    }
}
