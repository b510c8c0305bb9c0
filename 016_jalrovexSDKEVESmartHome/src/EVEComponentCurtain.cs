/*
 * Tracks a list of OpenState entries for one component and moves it between MQTT messages and
 * state dictionaries. Traits added through AddTrait, only ever of type OPEN_CLOSE, link a
 * ParameterID and a topic to the component. Every lookup in the update methods scans these traits.
 * UpdateValue and UpdateTraitByTopic accept a typed EVEComponentOpenCloseMqttPayload or JSON text
 * and overwrite OpenState. UpdateMqtt then serializes the resulting list into a message for the
 * matching trait's topic. GetStates exports the list in two formats, and SetStates imports the
 * JALROVEX form.
 */
using jalrovex.SDK.EVE.MQTT;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentCurtain : EVEComponentBase
    {
        #region Properties

        public override string UUID { get; set; } = "";
        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.CURTAIN;
        public override string ParameterID { get; set; } = "";
        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();
        public override EVEComponentName Name { get; set; } = new EVEComponentName();

        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();

        /// <summary>
        /// Get-only but filled by AddTrait. A component without traits ignores every update and
        /// never yields a message.
        /// </summary>
        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();
        /// <summary>
        /// The JSON name openStateValue is also the dictionary key used by GetStates and SetStates.
        /// Updates swap in a new list rather than editing entries.
        /// </summary>
        [JsonProperty("openStateValue")]
        public List<OpenState> OpenState { get; set; } = new List<OpenState>();


        #endregion Properties

        #region Methods

        /// <summary>
        /// Builds a message only after UpdateValue succeeds, carrying the complete OpenState list
        /// rather than just the incoming change. Returns null when nothing was applied or no trait
        /// owns this ParameterID.
        /// </summary>
        public override MqttMessage UpdateMqtt(string parameterID, object data)
        {
            if (this.UpdateValue(parameterID, data))
            {
                // Searches by ParameterID alone. When UpdateValue succeeded only through its topic
                // fallback, this list is empty and null is returned.
                List<EVESmartHomeTrait> traits = this.Traits.Where(x => x.ParameterID == parameterID).ToList();

                if (traits.Count > 0)
                {

                    EVEComponentOpenCloseMqttPayload updatePayload = new EVEComponentOpenCloseMqttPayload()
                    {
                        OpenState = this.OpenState
                    };

                    // At-least-once delivery with no retain flag. With several matches, the first
                    // trait's topic is used.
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
        /// Selects traits by type. The message depends on UpdateValue(EVETraitType), whose result
        /// is that of the last matching trait.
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
        /// Returns an UpdateTraitInfo for the first trait with this topic that can read the data,
        /// after copying any non-null OpenState from the payload. Trait type plays no part. Null
        /// means no trait with the topic accepted the data.
        /// </summary>
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            foreach (EVESmartHomeTrait trait in this.Traits)
            {
                if (trait.Topic == topic)
                {

                    // The is check guarantees a non-null payload, so this branch returns for the
                    // first trait whose topic matches.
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
                            // Null data throws on ToString and bad JSON throws in the parser. Both
                            // are swallowed and the loop moves to the next trait with this topic.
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
        /// Returns true when at least one OPEN_CLOSE trait matched and the data produced a non-null
        /// payload. Several matches apply the same payload repeatedly with the same end state.
        /// </summary>
        public override bool UpdateValue(string parameterID, object data)
        {
            bool result = false;

            List<EVESmartHomeTrait> trait = this.Traits.Where(x => x.ParameterID == parameterID).ToList();

            if (trait.Count == 0)
            {
                // No trait has this ParameterID, so the value is treated as a topic instead.
                trait = this.Traits.Where(x => x.Topic == parameterID).ToList();
            }

            foreach (EVESmartHomeTrait item in trait)
            {
                // Other trait types are skipped, so data aimed only at them returns false.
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

                                // Set even if the payload's OpenState is null, in which case the
                                // existing list is kept.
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
        /// Delegates per trait of this type, and each call overwrites result. For example, three
        /// matching traits return the third call's outcome; none returns false.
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
        /// Other trait types are dropped without error. Repeated calls add repeated traits, and the
        /// shorter overloads default ID and topic to empty strings.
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
        /// Produces at most one set of keys however many OPEN_CLOSE traits exist, thanks to the
        /// ContainsKey guards. It produces none without such a trait or for an unhandled format.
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
                            // Serializes the full list to a JSON string under openStateValue, the
                            // form SetStates reads back.
                            if (!result.ContainsKey("openStateValue") && this.OpenState != null)
                            {
                                result.Add("openStateValue", JsonConvert.SerializeObject(this.OpenState));
                            }
                            continue;

                        case EVEStateFormatType.GOOGLE:
                            // Skipped once openState or openPercent is present, so later
                            // OPEN_CLOSE traits add nothing. An empty list writes no key.
                            if (!result.ContainsKey("openState") && !result.ContainsKey("openPercent") && this.OpenState != null)
                            {

                                if (this.OpenState != null)
                                {
                                    if (this.OpenState.Count == 1)
                                    {
                                        // With exactly one entry, its percent is written directly.
                                        // The direction's enum name is added unless it is UNKNOWN.
                                        result.Add("openPercent", this.OpenState.First().OpenPercent);

                                        if (this.OpenState.First().OpenDirection != OpenDirectionType.UNKNOWN)
                                        {
                                            result.Add("openDirection", this.OpenState.First().OpenDirection.ToString());
                                        }
                                    }
                                    else if (this.OpenState.Count > 1)
                                    {
                                        // Joins each entry's ToJSON with commas inside brackets.
                                        // Entries X and Y give "[X,Y," before the last character
                                        // is removed and "]" appended, so the result is "[X,Y]".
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
        /// Ignores every key except openStateValue and skips null values.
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
                            if (item.Value is string)
                            {
                                // A JSON string is parsed into a fresh list. On a parse error the
                                // exception is swallowed and OpenState stays as before.
                                this.OpenState = JsonConvert.DeserializeObject<List<OpenState>>(item.Value.ToString());
                            }
                            else if (item.Value is List<OpenState>)
                            {
                                // An existing list is adopted by reference, not copied. Any other
                                // value type leaves OpenState unchanged.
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
