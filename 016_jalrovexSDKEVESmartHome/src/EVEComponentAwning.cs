/*
 * Models an awning whose state is a list of open-state entries, kept in sync through open/close
 * traits. Incoming data reaches that list through UpdateValue or UpdateTraitByTopic, either as a
 * ready payload object or as its JSON text. UpdateMqtt applies such data and then builds an
 * outgoing MQTT message that carries the whole list on the matching trait's topic. GetStates
 * exports the list either as one JSON string or in the Google key layout, and SetStates reads the
 * first form back. Traits must be added first, because every update path looks its target up among
 * them and acts only on OPEN_CLOSE traits.
 */
using jalrovex.SDK.EVE.MQTT;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.EVE.SmartHome
{
    /// <summary>
    /// Tenda da sole
    /// </summary>
    /// 
    public class EVEComponentAwning : EVEComponentBase
    {
        public override string UUID { get; set; } = "";
        /// <summary>
        /// The type is fixed to AWNING by default, which is the same value the base class's
        /// FromJSON uses to pick this class.
        /// </summary>
        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.AWNING;
        public override string ParameterID { get; set; } = "";
        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();
        public override EVEComponentName Name { get; set; } = new EVEComponentName();
        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();
        /// <summary>
        /// The list is get-only, so entries arrive through AddTrait, and in this class AddTrait
        /// only creates open/close traits.
        /// </summary>
        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();

        /// <summary>
        /// Percentuale attuale di apertura: da 0 (chiuso) a 100 (aperto)
        /// </summary>
        [JsonProperty(PropertyName = "openStateValue")]
        public List<OpenState> OpenState { get; set; } = new List<OpenState>();

        #region Background

        /// <summary>
        /// Returns null when UpdateValue accepted nothing or when no trait has this exact
        /// ParameterID. UpdateValue also falls back to matching by topic, so data addressed by
        /// topic is stored but still yields null here. The payload is the whole OpenState list, not
        /// just the changed entry. It is sent at least once, not retained, on the topic of the
        /// first matching trait.
        /// </summary>
        public override MqttMessage UpdateMqtt(string parameterID, object data)
        {
            if(UpdateValue(parameterID, data))
            {
                List<EVESmartHomeTrait> traits = Traits.Where(x => x.ParameterID == parameterID).ToList();
                if(traits.Count > 0)
                {
                    return new MqttMessage
                    {
                        Payload = new EVEComponentOpenCloseMqttPayload
                        {
                            OpenState = OpenState
                        }.ToByteArray(),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = traits.First().Topic
                    };
                }
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Follows the same flow as the parameter overload, but looks traits up by type, so the
        /// message goes to the topic of the first trait of that type.
        /// </summary>
        public override MqttMessage UpdateMqtt(EVETraitType traitType, object data)
        {
            if(UpdateValue(traitType, data))
            {
                List<EVESmartHomeTrait> traits = Traits.Where(x => x.TraitType == traitType).ToList();
                if(traits.Count > 0)
                {
                    return new MqttMessage
                    {
                        Payload = new EVEComponentOpenCloseMqttPayload
                        {
                            OpenState = OpenState
                        }.ToByteArray(),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = traits.First().Topic
                    };
                }
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Uses only the first trait whose topic matches and whose data converts. A payload object
        /// is taken as is; anything else is turned into text and parsed as JSON. If parsing fails,
        /// the loop moves on to the next trait with that topic. A payload whose OpenState is null
        /// still produces a result carrying the trait's ParameterID and type, but leaves the stored
        /// list unchanged. Returns null when no trait matches.
        /// </summary>
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            foreach(EVESmartHomeTrait eveTrait in Traits)
            {
                if(eveTrait.Topic == topic)
                {
                    if(data is EVEComponentOpenCloseMqttPayload)
                    {
                        try
                        {
                            EVEComponentOpenCloseMqttPayload openCloseValue = data as EVEComponentOpenCloseMqttPayload;
                            if(openCloseValue != null && openCloseValue.OpenState != null)
                                OpenState = openCloseValue.OpenState;
                            return new UpdateTraitInfo
                            {
                                ID = eveTrait.ParameterID,
                                TraitType = eveTrait.TraitType,
                                Value = openCloseValue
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
                            // data.ToString() has to produce the payload's JSON; a raw JSON string
                            // and a JObject both do, since each prints as JSON text.
                            EVEComponentOpenCloseMqttPayload openCloseValue = JsonConvert.DeserializeObject<EVEComponentOpenCloseMqttPayload>(data.ToString());
                            if(openCloseValue != null && openCloseValue.OpenState != null)
                                OpenState = openCloseValue.OpenState;
                            return new UpdateTraitInfo
                            {
                                ID = eveTrait.ParameterID,
                                TraitType = eveTrait.TraitType,
                                Value = openCloseValue
                            };
                        }
                        catch { }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The argument may be a ParameterID or, when no trait has that ID, a topic. Only
        /// OPEN_CLOSE traits are considered. Returns true once any trait received a non-null
        /// payload, even if that payload's OpenState was null and the stored list was kept. Null
        /// data goes to the JSON branch, where ToString fails inside the try, so the result stays
        /// false.
        /// </summary>
        public override bool UpdateValue(string parameterID, object data)
        {
            bool result = false;
            List<EVESmartHomeTrait> traits = Traits.Where(x => x.ParameterID == parameterID).ToList();
            if(traits.Count == 0)
                traits = Traits.Where(x => x.Topic == parameterID).ToList();
            foreach(EVESmartHomeTrait trait in traits)
            {
                if(trait.TraitType == EVETraitType.OPEN_CLOSE)
                {
                    if(data is EVEComponentOpenCloseMqttPayload)
                    {
                        try
                        {
                            EVEComponentOpenCloseMqttPayload openCloseValue = data as EVEComponentOpenCloseMqttPayload;
                            if(openCloseValue != null)
                            {
                                if(openCloseValue.OpenState != null)
                                    OpenState = openCloseValue.OpenState;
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
                            EVEComponentOpenCloseMqttPayload openCloseValue = JsonConvert.DeserializeObject<EVEComponentOpenCloseMqttPayload>(data.ToString());
                            if(openCloseValue != null)
                            {
                                if(openCloseValue.OpenState != null)
                                    OpenState = openCloseValue.OpenState;
                                result = true;
                            }
                        }
                        catch { }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Applies data once per trait of the given type, each through that trait's ParameterID.
        /// The value returned is the one from the last call, so with traits A then B it reports B's
        /// outcome. With no trait of this type it returns false.
        /// </summary>
        public override bool UpdateValue(EVETraitType traitType, object data)
        {
            bool result = false;
            foreach(EVESmartHomeTrait trait in Traits.Where(x => x.TraitType == traitType).ToList())
                result = UpdateValue(trait.ParameterID, data);
            return result;
        }

        /// <summary>
        /// This overload and the next each chain to the three-argument overload, filling the
        /// missing ID and topic with empty strings.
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
        /// Only OPEN_CLOSE creates a trait; every other type is ignored. Each call appends a new
        /// trait, so calling twice gives two open/close traits.
        /// </summary>
        public override void AddTrait(EVETraitType traitType, string ID, string topic)
        {
            switch(traitType)
            {
                case EVETraitType.OPEN_CLOSE:
                    Traits.Add(new EveSmartHomeTraitOpenClose { ParameterID = ID, Topic = topic });
                    break;
            }
        }

        /// <summary>
        /// Returns an empty dictionary when there is no open/close trait, and adds each key at most
        /// once when there are several. The JALROVEX format stores the whole list as a JSON string
        /// under openStateValue, the same form SetStates reads back.
        /// </summary>
        public override Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX)
        {
            Dictionary<string, object> states = new Dictionary<string, object>();
            foreach(EVESmartHomeTrait eveTrait in Traits)
            {
                if(eveTrait.TraitType == EVETraitType.OPEN_CLOSE)
                {
                    switch(formatType)
                    {
                        case EVEStateFormatType.JALROVEX:
                            if(!states.ContainsKey("openStateValue") && OpenState != null)
                                states.Add("openStateValue", JsonConvert.SerializeObject(OpenState));
                            break;
                        case EVEStateFormatType.GOOGLE:
                            // The guard checks the keys both branches add, so the state is added
                            // once however many OPEN_CLOSE traits exist.
                            if(!states.ContainsKey("openState") && !states.ContainsKey("openPercent"))
                            {
                                if(OpenState != null && OpenState != null)
                                {
                                    // With exactly one entry, the Google layout gets openPercent
                                    // as a raw value, plus openDirection as the enum name unless
                                    // it is UNKNOWN. An empty list adds no key.
                                    if(OpenState.Count == 1)
                                    {
                                        states.Add("openPercent", OpenState.First().OpenPercent);
                                        if(OpenState.First().OpenDirection != OpenDirectionType.UNKNOWN)
                                            states.Add("openDirection", OpenState.First().OpenDirection.ToString());
                                    }
                                    else if(OpenState.Count > 1)
                                    {
                                        // Several entries are joined into JSON array text. With
                                        // entries A and B the loop builds "[A,B,", and the
                                        // trailing comma is cut before the closing bracket, giving
                                        // "[A,B]".
                                        string openStateJSON = "[";
                                        foreach(OpenState openState in OpenState)
                                            openStateJSON += openState.ToJSON() + ",";
                                        if(OpenState.Count > 0)
                                            openStateJSON = openStateJSON.Substring(0, openStateJSON.Length - 1);
                                        openStateJSON += "]";
                                        states.Add("openState", openStateJSON);
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            return states;
        }

        /// <summary>
        /// Reads only the openStateValue key and ignores other keys and null values. A string is
        /// parsed as a JSON list, and a ready List&lt;OpenState&gt; is taken directly. Any other
        /// value type, or a parse error, leaves the current list unchanged.
        /// </summary>
        public override void SetStates(Dictionary<string, object> states)
        {
            foreach(KeyValuePair<string, object> state in states)
                if(state.Value != null)
                    switch(state.Key)
                    {
                        case "openStateValue":
                            try
                            {
                                if(state.Value is string)
                                    OpenState = JsonConvert.DeserializeObject<List<OpenState>>(state.Value.ToString());
                                else if(state.Value is List<OpenState>)
                                    OpenState = state.Value as List<OpenState>;
                            }
                            catch { }
                            break;
                    }
        }

        #endregion
    }
}
