namespace jalrovex.SDK.EVE.SmartHome
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using jalrovex.SDK.EVE.MQTT;

    /// <summary>
    /// Represents a gate component, in EVE.
    /// The method inherited from the base component and must be overridden only if a specific implementation is needed by the plugin
    /// Arguments and returns value are described in <see cref="EVEComponentBase"/>
    /// </summary>
    public class EVEComponentGate : EVEComponentBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets universally unique identifier associated to the component.
        /// </summary>
        public override string UUID { get; set; } = "";

        /// <summary>
        /// Gets or sets the type of the component
        /// </summary>
        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.GATE;

        public override string ParameterID { get; set; } = "";

        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();
        

        /// <summary>
        /// Gets or sets the name of the component.
        /// </summary>
        public override EVEComponentName Name { get; set; } = new EVEComponentName();

        /// <summary>
        /// Gets or sets child components if exists, otherwise EMPTY list.
        /// </summary>
        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();

        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();

        [JsonProperty("openStateValue")]
        public List<OpenState> OpenState { get; set; } = new List<OpenState>();

        #endregion

        /// <summary>
        /// Used to create a MQTT message object with component name and value information.
        /// </summary>
        /// <param name="parameterID">The name of the component.</param>
        /// <param name="data">Contain the appropriate payload for the specific topic.</param>
        /// <returns>A MQTT message with related component name, value and type.</returns>
        public override MqttMessage UpdateMqtt(string parameterID, object data)
        {
            // Returns null when nothing was updated, or when the update matched only through the
            // topic fallback. The lookup below uses ParameterID alone.
            if (this.UpdateValue(parameterID, data))
            {
                List<EVESmartHomeTrait> traits = this.Traits.Where(x => x.ParameterID == parameterID).ToList();
                if (traits.Count > 0)
                {
                    EVEComponentOpenCloseMqttPayload updatePayload = new EVEComponentOpenCloseMqttPayload()
                    {
                        OpenState = this.OpenState
                    };
                    // QoS AtLeastOnce means subscribers may see the same message more than once.
                    // Retain is off, so late subscribers do not get the last state.
                    return new MqttMessage
                    {
                        Payload = updatePayload.ToByteArray(),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = traits.First().Topic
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
        public override MqttMessage UpdateMqtt(EVETraitType traitType, object data)
        {
            if (this.UpdateValue(traitType, data))
            {
                // When several traits have this type, only the first one's topic is used.
                List<EVESmartHomeTrait> traits = this.Traits.Where(x => x.TraitType == traitType).ToList();
                if (traits.Count > 0)
                {
                    EVEComponentOpenCloseMqttPayload updatePayload = new EVEComponentOpenCloseMqttPayload()
                    {
                        OpenState = this.OpenState
                    };
                    return new MqttMessage
                    {
                        Payload = updatePayload.ToByteArray(),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = traits.First().Topic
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
        /// Update the value for a specific topic into the Smart Home plugin object.
        /// </summary>
        /// <param name="topic">The name of the component</param>
        /// <param name="data">Contain the appropriate payload for the specific topic.</param>
        /// <returns>UpdateTraitInfo</returns>
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            foreach (EVESmartHomeTrait trait in this.Traits)
            {
                if (trait.Topic == topic)
                {
                    // A typed payload is taken directly. Any other data is turned into a string
                    // with ToString and parsed as JSON.
                    if (data is EVEComponentOpenCloseMqttPayload)
                    {
                        try
                        {
                            EVEComponentOpenCloseMqttPayload tmpData = data as EVEComponentOpenCloseMqttPayload;
                            // A payload without OpenState keeps the current state, yet it is still
                            // returned as an update.
                            if (tmpData?.OpenState != null)
                            {
                                this.OpenState = tmpData.OpenState;
                            }
                            return new UpdateTraitInfo()
                            {
                                ID = trait.ParameterID,
                                TraitType = trait.TraitType,
                                Value = tmpData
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
                            // With null data, ToString throws here, the catch swallows it, and the
                            // loop moves on to the next matching trait.
                            EVEComponentOpenCloseMqttPayload tmpData = JsonConvert.DeserializeObject<EVEComponentOpenCloseMqttPayload>(data.ToString());
                            if (tmpData?.OpenState != null)
                            {
                                this.OpenState = tmpData.OpenState;
                            }
                            return new UpdateTraitInfo()
                            {
                                ID = trait.ParameterID,
                                TraitType = trait.TraitType,
                                Value = tmpData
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
        /// Update the value for a specific plugin trait.
        /// </summary>
        /// <param name="parameterID">The ID of the plugin trait.</param>
        /// <param name="data">Object values</param>
        /// <returns>True if succeed to update, False if failed. </returns>
        public override bool UpdateValue(string parameterID, object data)
        {
            bool retValue = false;

            // ParameterID matches take precedence. Topic matching is only a fallback when no
            // ParameterID matches.
            List<EVESmartHomeTrait> traits = this.Traits.Where(x => x.ParameterID == parameterID).ToList();
            if (traits.Count == 0)
            {
                traits = this.Traits.Where(x => x.Topic == parameterID).ToList();
            }

            foreach (EVESmartHomeTrait trait in traits)
            {
                // Traits other than OPEN_CLOSE never change state and never make the result true.
                if (trait.TraitType == EVETraitType.OPEN_CLOSE)
                {
                    if (data is EVEComponentOpenCloseMqttPayload)
                    {
                        try
                        {
                            EVEComponentOpenCloseMqttPayload tmpData = data as EVEComponentOpenCloseMqttPayload;
                            if (tmpData != null)
                            {
                                if (tmpData.OpenState != null)
                                {
                                    this.OpenState = tmpData.OpenState;
                                }
                                // True as soon as a payload object exists, even if its OpenState
                                // was null and the state stayed the same.
                                retValue = true;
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
                            EVEComponentOpenCloseMqttPayload tmpData = JsonConvert.DeserializeObject<EVEComponentOpenCloseMqttPayload>(data.ToString());
                            if (tmpData != null)
                            {
                                if (tmpData.OpenState != null)
                                {
                                    this.OpenState = tmpData.OpenState;
                                }
                                retValue = true;
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }

            return retValue;
        }

        public override bool UpdateValue(EVETraitType traitType, object data)
        {
            bool retValue = false;

            List<EVESmartHomeTrait> traits = this.Traits.Where(x => x.TraitType == traitType).ToList();
            foreach (EVESmartHomeTrait trait in traits)
            {
                // Only the last trait's result survives, because each call overwrites the previous
                // one.
                retValue = this.UpdateValue(trait.ParameterID, data);
            }

            return retValue;
        }

        /// <summary>
        /// Add a plugin trait.
        /// </summary>
        /// <param name="traitType">Plugin trait type.</param>
        public override void AddTrait(EVETraitType traitType)
        {
            this.AddTrait(traitType, "");
        }

        /// <summary>
        /// Add a plugin trait.
        /// </summary>
        /// <param name="traitType">Plugin trait type.</param>
        /// <param name="ID">Plugin trait ID.</param>
        public override void AddTrait(EVETraitType traitType, string ID)
        {
            this.AddTrait(traitType, ID, "");
        }

        /// <summary>
        /// Add a plugin trait.
        /// </summary>
        /// <param name="traitType">Plugin trait type.</param>
        /// <param name="ID">Plugin trait ID.</param>
        /// <param name="topic">Plugin trait topic.</param>
        public override void AddTrait(EVETraitType traitType, string ID, string topic)
        {
            if (traitType == EVETraitType.OPEN_CLOSE)
            {
                // Trait types other than OPEN_CLOSE are dropped without any error.
                this.Traits.Add(new EveSmartHomeTraitOpenClose()
                {
                    ParameterID = ID,
                    Topic = topic
                });
            }
        }

        /// <summary>
        /// Get current states for this component.
        /// </summary>
        /// <param name="formatType">The state format Jalrovex type (default value) / Google type.</param>
        /// <returns>Current states.</returns>
        public override Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX)
        {
            Dictionary<string, object> stateValues = new Dictionary<string, object>();
            
            foreach (EVESmartHomeTrait trait in this.Traits)
            {
                if (trait.TraitType == EVETraitType.OPEN_CLOSE)
                {
                    switch (formatType)
                    {
                        case EVEStateFormatType.JALROVEX:

                            // All open/close traits share one OpenState list, so the key check
                            // adds it only once. An empty list is still written as "[]".
                            if (!stateValues.ContainsKey("openStateValue") && this.OpenState != null)
                            {
                                stateValues.Add("openStateValue", JsonConvert.SerializeObject(this.OpenState));
                            }

                            break;
                        case EVEStateFormatType.GOOGLE:

                            // This guard checks "openState" and "openPercent", so a second
                            // OPEN_CLOSE trait adds nothing more.
                            if (!stateValues.ContainsKey("openState") && !stateValues.ContainsKey("openPercent") && this.OpenState != null)
                            {
                                if (this.OpenState != null)
                                {
                                    // One entry becomes flat "openPercent" and "openDirection"
                                    // keys. Several entries become a JSON array string under
                                    // "openState". An empty list adds no key.
                                    if (this.OpenState.Count == 1)
                                    {
                                        stateValues.Add("openPercent", this.OpenState.First().OpenPercent);

                                        if (this.OpenState.First().OpenDirection != OpenDirectionType.UNKNOWN)
                                        {
                                            stateValues.Add("openDirection", this.OpenState.First().OpenDirection.ToString());
                                        }
                                    }
                                    else if (this.OpenState.Count > 1)
                                    {
                                        // Built by hand: for entries A and B, "[A,B," has its
                                        // trailing comma cut and becomes "[A,B]".
                                        string tmp = "[";
                                        foreach (OpenState os in this.OpenState)
                                        {
                                            tmp += os.ToJSON() + ",";
                                        }

                                        if (this.OpenState.Count > 0)
                                        {
                                            tmp = tmp.Substring(0, tmp.Length - 1);
                                        }
                                        tmp += "]";

                                        stateValues.Add("openState", tmp);
                                    }
                                }

                            }

                            break;
                    }
                }
            }

            return stateValues;
        }

        /// <summary>
        /// Set states for this component. 
        /// </summary>
        /// <remarks>
        /// Type of states are related to <see cref="EVETraitType"/>
        /// </remarks>
        /// <param name="states">Values in the specific way used into the plugin. For example "TargetPosition : 50"</param>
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
                            // A JSON string is deserialized. A List<OpenState> is assigned by
                            // reference. Other types and bad JSON are ignored, and the current
                            // state is kept.
                            if (item.Value is String)
                            {
                                this.OpenState = JsonConvert.DeserializeObject<List<OpenState>>(item.Value.ToString());
                            }
                            else if (item.Value is List<OpenState>)
                            {
                                this.OpenState = item.Value as List<OpenState>;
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
