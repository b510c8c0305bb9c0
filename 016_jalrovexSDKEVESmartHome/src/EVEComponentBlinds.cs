/*
 * Keeps a list of OpenState entries in step with MQTT messages and with state dictionaries.
 * AddTrait registers OPEN_CLOSE traits that tie a ParameterID and a topic to the component, and
 * every update path looks traits up in that list. Incoming data reaches OpenState through
 * UpdateValue or UpdateTraitByTopic. That data is either an EVEComponentOpenCloseMqttPayload or
 * text that parses into one. UpdateMqtt wraps the updated list in an outgoing message. GetStates
 * and SetStates read and write the same list, so OpenState is the state all methods share.
 */
using jalrovex.SDK.EVE.MQTT;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentBlinds : EVEComponentBase
    {
        #region Properties

        public override string UUID { get; set; } = "";
        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.BLINDS;
        public override string ParameterID { get; set; } = "";
        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();
        public override EVEComponentName Name { get; set; } = new EVEComponentName();

        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();

        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();
        /// <summary>
        /// Serialized as openStateValue, the key GetStates writes and SetStates reads in JALROVEX
        /// format. Updates replace the list by reference instead of merging entries.
        /// </summary>
        [JsonProperty("openStateValue")]
        public List<OpenState> OpenState { get; set; } = new List<OpenState>();


        #endregion Properties

        #region Methods

        /// <summary>
        /// Runs UpdateValue first and builds a message only on success. The payload carries the
        /// whole current list. Null comes back when the update fails or when no trait has this
        /// ParameterID.
        /// </summary>
        public override MqttMessage UpdateMqtt(string parameterID, object data)
        {
            if (this.UpdateValue(parameterID, data))
            {
                // Matches ParameterID only, while UpdateValue also falls back to topics, so state
                // applied through that fallback still returns null here.
                List<EVESmartHomeTrait> traits = this.Traits.Where(x => x.ParameterID == parameterID).ToList();

                if (traits.Count > 0)
                {

                    EVEComponentOpenCloseMqttPayload updatePayload = new EVEComponentOpenCloseMqttPayload()
                    {
                        OpenState = this.OpenState
                    };

                    // Sent at least once and not retained, on the topic of the first matching
                    // trait.
                    MqttMessage mqttMessage = new MqttMessage()
                    {
                        Payload = updatePayload.ToByteArray(),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = traits.First().Topic
                    };

                    return mqttMessage;
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Selects traits by type instead of ParameterID. Whether a message is built depends on the
        /// last matching trait's update, as reported by UpdateValue(EVETraitType).
        /// </summary>
        public override MqttMessage UpdateMqtt(EVETraitType traitType, object data)
        {
            if (this.UpdateValue(traitType, data))
            {
                List<EVESmartHomeTrait> traits = this.Traits.Where(x => x.TraitType == traitType).ToList();

                if (traits.Count > 0)
                {

                    EVEComponentOpenCloseMqttPayload updatePayload = new EVEComponentOpenCloseMqttPayload()
                    {
                        OpenState = this.OpenState
                    };

                    MqttMessage mqttMessage = new MqttMessage()
                    {
                        Payload = updatePayload.ToByteArray(),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = traits.First().Topic
                    };

                    return mqttMessage;
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Finds the first trait with this topic whose data can be read and replaces OpenState from
        /// the payload. It then returns that trait's ParameterID and type together with the
        /// payload. The trait type is not checked here. Returns null when no trait accepts the
        /// data.
        /// </summary>
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            foreach (EVESmartHomeTrait trait in this.Traits)
            {
                if (trait.Topic == topic)
                {

                    if (data is EVEComponentOpenCloseMqttPayload)
                    {
                        try
                        {
                            EVEComponentOpenCloseMqttPayload payload = data as EVEComponentOpenCloseMqttPayload;

                            if (payload != null)
                            {

                                if (payload.OpenState != null)
                                {
                                    this.OpenState = payload.OpenState;
                                }
                            }

                            UpdateTraitInfo updateTraitInfo = new UpdateTraitInfo()
                            {
                                ID = trait.ParameterID,
                                TraitType = trait.TraitType,
                                Value = payload
                            };

                            return updateTraitInfo;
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
                            // Other data is parsed from its text. Null data or invalid JSON
                            // throws, the error is swallowed and the next trait with the same
                            // topic is tried. JSON that parses to null still returns an
                            // UpdateTraitInfo with a null Value.
                            EVEComponentOpenCloseMqttPayload payload = JsonConvert.DeserializeObject<EVEComponentOpenCloseMqttPayload>(data.ToString());

                            if (payload != null)
                            {

                                if (payload.OpenState != null)
                                {
                                    this.OpenState = payload.OpenState;
                                }
                            }

                            UpdateTraitInfo updateTraitInfo = new UpdateTraitInfo()
                            {
                                ID = trait.ParameterID,
                                TraitType = trait.TraitType,
                                Value = payload
                            };

                            return updateTraitInfo;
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
        /// Applies data for each OPEN_CLOSE trait matched by parameterID and returns true if any of
        /// them produced a non-null payload. Matching several traits applies the same payload again
        /// and ends in the same state.
        /// </summary>
        public override bool UpdateValue(string parameterID, object data)
        {
            bool result = false;

            List<EVESmartHomeTrait> trait = this.Traits.Where(x => x.ParameterID == parameterID).ToList();

            if (trait.Count == 0)
            {
                // With no ParameterID match, the argument is retried as a topic.
                trait = this.Traits.Where(x => x.Topic == parameterID).ToList();
            }

            foreach (EVESmartHomeTrait item in trait)
            {
                if (item.TraitType == EVETraitType.OPEN_CLOSE)
                {
                    if (data is EVEComponentOpenCloseMqttPayload)
                    {
                        try
                        {
                            EVEComponentOpenCloseMqttPayload payload = data as EVEComponentOpenCloseMqttPayload;

                            if (payload != null)
                            {

                                if (payload.OpenState != null)
                                {
                                    this.OpenState = payload.OpenState;
                                }

                                // Counts as success even when the payload's OpenState is null and
                                // the current list stays; only a null payload fails.
                                result = true;
                            }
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
                            // Null data (its ToString throws) and parse errors are swallowed,
                            // leaving result unchanged.
                            EVEComponentOpenCloseMqttPayload payload = JsonConvert.DeserializeObject<EVEComponentOpenCloseMqttPayload>(data.ToString());

                            if (payload != null)
                            {

                                if (payload.OpenState != null)
                                {
                                    this.OpenState = payload.OpenState;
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
        /// Each matching trait's call overwrites result, so the return value reflects the last one.
        /// No matching trait gives false.
        /// </summary>
        public override bool UpdateValue(EVETraitType traitType, object data)
        {
            bool result = false;
            foreach (EVESmartHomeTrait item in this.Traits.Where(x => x.TraitType == traitType).ToList())
            {
                result = this.UpdateValue(item.ParameterID, data);
            }
            return result;
        }

        public override void AddTrait(EVETraitType traitType)
        {
            this.AddTrait(traitType, "");
        }

        public override void AddTrait(EVETraitType traitType, string ID)
        {
            this.AddTrait(traitType, ID, "");
        }

        /// <summary>
        /// Only OPEN_CLOSE adds a trait; other types are ignored without error. Duplicates are not
        /// checked. The shorter overloads pass empty strings for ID and topic.
        /// </summary>
        public override void AddTrait(EVETraitType traitType, string ID, string topic)
        {
            if (traitType == EVETraitType.OPEN_CLOSE)
            {
                this.Traits.Add(new EveSmartHomeTraitOpenClose()
                {
                    ParameterID = ID,
                    Topic = topic
                });
            }
        }

        /// <summary>
        /// Writes keys only if an OPEN_CLOSE trait exists, and at most once thanks to the
        /// ContainsKey guards. A format other than the two handled cases yields an empty
        /// dictionary.
        /// </summary>
        public override Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX)
        {

            Dictionary<string, object> result = new Dictionary<string, object>();

            foreach (EVESmartHomeTrait trait in this.Traits)
            {

                if (trait.TraitType == EVETraitType.OPEN_CLOSE)
                {
                    switch (formatType)
                    {
                        case EVEStateFormatType.JALROVEX:
                            // The whole list goes in as one JSON string, which SetStates can parse
                            // back.
                            if (!result.ContainsKey("openStateValue") && this.OpenState != null)
                            {
                                result.Add("openStateValue", JsonConvert.SerializeObject(this.OpenState));
                            }
                            continue;

                        case EVEStateFormatType.GOOGLE:
                            if (!result.ContainsKey("openState") && !result.ContainsKey("openPercent") && this.OpenState != null)
                            {

                                if (this.OpenState != null)
                                {
                                    if (this.OpenState.Count == 1)
                                    {
                                        // A single entry is flattened into openPercent plus
                                        // openDirection as the enum name; openDirection is left
                                        // out when UNKNOWN. An empty list adds nothing.
                                        result.Add("openPercent", this.OpenState.First().OpenPercent);

                                        if (this.OpenState.First().OpenDirection != OpenDirectionType.UNKNOWN)
                                        {
                                            result.Add("openDirection", this.OpenState.First().OpenDirection.ToString());
                                        }
                                    }
                                    else if (this.OpenState.Count > 1)
                                    {
                                        // Several entries form a JSON array string. For two
                                        // entries whose ToJSON gives A and B, tmp becomes "[A,B,".
                                        // The trailing comma is cut and "]" is added, giving
                                        // "[A,B]".
                                        string tmp = "[";
                                        foreach (OpenState state in this.OpenState)
                                        {
                                            tmp += state.ToJSON() + ",";
                                        }
                                        if (this.OpenState.Count > 0)
                                        {
                                            tmp = tmp.Substring(0, tmp.Length - 1);
                                        }

                                        tmp += "]";

                                        result.Add("openState", tmp);
                                    }
                                }
                            }
                            continue;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only a non-null openStateValue entry changes state; other keys are ignored.
        /// </summary>
        public override void SetStates(Dictionary<string, object> states)
        {
            foreach (var item in states)
            {
                if (item.Value != null)
                {

                    if (item.Key == "openStateValue")
                    {
                        try
                        {
                            // Text is parsed as a JSON list of OpenState, the form GetStates
                            // writes. A parse error keeps the current list.
                            if (item.Value is string)
                            {
                                this.OpenState = JsonConvert.DeserializeObject<List<OpenState>>(item.Value.ToString());
                            }
                            else if (item.Value is List<OpenState>)
                            {
                                // A list is stored by reference, so later edits by the caller show
                                // up in OpenState. Values of any other type change nothing.
                                this.OpenState = item.Value as List<OpenState>;
                            }
                        }
                        catch
                        {
                            continue;
                        }
                    }

                }
            }
        }

        #endregion Methods
    }
}
