/*
 * Holds a component's OpenState list and synchronizes it with MQTT traffic and dictionary-based
 * state. AddTrait stores OPEN_CLOSE traits that pair a ParameterID with a topic, and the update
 * methods locate traits through this list. Data arrives as an EVEComponentOpenCloseMqttPayload
 * object or as JSON text and replaces OpenState via UpdateValue or UpdateTraitByTopic. UpdateMqtt
 * calls UpdateValue and, on success, sends the resulting list. GetStates and SetStates expose and
 * restore the same list, so every path reads and writes this one shared field.
 */
using jalrovex.SDK.EVE.MQTT;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentDoor : EVEComponentBase
    {
        #region Properties

        public override string UUID { get; set; } = "";
        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.DOOR;
        public override string ParameterID { get; set; } = "";
        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();
        public override EVEComponentName Name { get; set; } = new EVEComponentName();

        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();

        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();
        /// <summary>
        /// Named openStateValue in JSON, matching the key GetStates emits and SetStates accepts.
        /// Assignments replace the list wholesale.
        /// </summary>
        [JsonProperty("openStateValue")]
        public List<OpenState> OpenState { get; set; } = new List<OpenState>();


        #endregion Properties

        #region Methods

        /// <summary>
        /// Calls UpdateValue, then packages the full OpenState list for the first trait with this
        /// ParameterID. Null results when the update fails or no trait has that ParameterID.
        /// </summary>
        public override MqttMessage UpdateMqtt(string parameterID, object data)
        {
            if (this.UpdateValue(parameterID, data))
            {
                // Only ParameterID is searched here, unlike UpdateValue's topic fallback. An
                // update applied via a topic therefore returns null.
                List<EVESmartHomeTrait> traits = this.Traits.Where(x => x.ParameterID == parameterID).ToList();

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
        /// Type-based counterpart of the method above. Success comes from the last matching trait's
        /// UpdateValue call.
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
        /// Takes the first trait whose topic matches and whose data is readable, copies a non-null
        /// OpenState from the payload, and reports that trait's ParameterID, type and payload.
        /// Trait type is not checked. Returns null when no trait accepts the data.
        /// </summary>
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            foreach (EVESmartHomeTrait trait in this.Traits)
            {
                if (trait.Topic == topic)
                {

                    // A typed payload is used directly; passing the is check means it is not null.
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
                            // Anything else goes through ToString and the JSON parser. Exceptions
                            // from null data or bad JSON are swallowed, and the next trait with
                            // the topic is tried.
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
        /// True if any matched OPEN_CLOSE trait got a non-null payload from the data. Multiple
        /// matches reapply the identical payload, so the final state is the same as with one.
        /// </summary>
        public override bool UpdateValue(string parameterID, object data)
        {
            bool result = false;

            List<EVESmartHomeTrait> trait = this.Traits.Where(x => x.ParameterID == parameterID).ToList();

            if (trait.Count == 0)
            {
                // Fallback lets a topic stand in for the ParameterID when no ParameterID matches.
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

                                // Succeeds even when the payload's OpenState is null, keeping the
                                // old list.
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
                            // Failures here, including null data whose ToString throws, are
                            // swallowed and leave result as it was.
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
        /// Result is replaced on every iteration, so only the last matching trait's outcome is
        /// returned. With no match the result is false.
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
        /// Non-OPEN_CLOSE types are ignored without error. No duplicate check is made, and missing
        /// ID and topic default to empty strings via the overloads above.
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
        /// Keys appear only when an OPEN_CLOSE trait exists, once at most, because of the
        /// ContainsKey checks. An unhandled format returns an empty dictionary.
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
                            // Stores the list as one JSON string that SetStates can deserialize.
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
                                        // A lone entry gives openPercent directly, plus
                                        // openDirection as the enum name when it is not UNKNOWN.
                                        // No entries means no key.
                                        result.Add("openPercent", this.OpenState.First().OpenPercent);

                                        if (this.OpenState.First().OpenDirection != OpenDirectionType.UNKNOWN)
                                        {
                                            result.Add("openDirection", this.OpenState.First().OpenDirection.ToString());
                                        }
                                    }
                                    else if (this.OpenState.Count > 1)
                                    {
                                        // Multiple entries are concatenated into a JSON array
                                        // string. With P and Q from ToJSON, tmp reads "[P,Q," and
                                        // loses its trailing comma before "]" makes "[P,Q]".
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
        /// Restores OpenState only from a non-null openStateValue entry; everything else is
        /// ignored.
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
                                // Parses the text as a JSON list of OpenState, the form GetStates
                                // writes. A parse error leaves the list unchanged.
                                this.OpenState = JsonConvert.DeserializeObject<List<OpenState>>(item.Value.ToString());
                            }
                            else if (item.Value is List<OpenState>)
                            {
                                // The caller's list becomes OpenState by reference. Values of
                                // other types change nothing.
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
