namespace jalrovex.SDK.EVE.SmartHome
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using jalrovex.SDK.EVE.MQTT;

    /// <summary>
    /// Represents a garage component, in EVE.
    /// The method inherited from the base component and must be overridden only if a specific implementation is needed by the plugin
    /// Arguments and returns value are described in <see cref="EVEComponentBase"/>
    /// </summary>
    public class EVEComponentGarage : EVEComponentBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets universally unique identifier associated to the component.
        /// </summary>
        public override string UUID { get; set; } = "";

        /// <summary>
        /// Gets or sets the type of the component
        /// </summary>
        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.GARAGE;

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
            // The message is built only after the stored state has actually changed. A failed
            // update, meaning no matching OPEN_CLOSE trait or an unparsable payload, yields null,
            // so callers must handle null.
            if (this.UpdateValue(parameterID, data))
            {
                // UpdateValue also falls back to matching by topic, but this lookup uses
                // ParameterID only. An update found only through its topic returns null here even
                // though the state was changed.
                List<EVESmartHomeTrait> traits = this.Traits.Where(x => x.ParameterID == parameterID).ToList();
                if (traits.Count > 0)
                {
                    EVEComponentOpenCloseMqttPayload updatePayload = new EVEComponentOpenCloseMqttPayload()
                    {
                        OpenState = this.OpenState
                    };
                    // The payload always carries the whole OpenState list, not just the changed
                    // part. When several traits match, the first one's topic is used.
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
        /// Used to create a MQTT message object with component name and value information.
        /// </summary>
        /// <param name="traitType">The type of trait you want to update.</param>
        /// <param name="data">Contain the appropriate payload for the specific topic.</param>
        /// <returns>A MQTT message with related component name, value and type.</returns>
        public override MqttMessage UpdateMqtt(EVETraitType traitType, object data)
        {
            if (this.UpdateValue(traitType, data))
            {
                // When several traits share the type, the message goes only to the first trait's
                // topic.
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
                    // An already-typed payload is used as is. Anything else is passed through
                    // ToString and parsed as JSON.
                    if (data is EVEComponentOpenCloseMqttPayload)
                    {
                        try
                        {
                            EVEComponentOpenCloseMqttPayload tmpData = data as EVEComponentOpenCloseMqttPayload;
                            // A payload without OpenState leaves the current state untouched, yet
                            // it is still reported back as an update.
                            if (tmpData?.OpenState != null)
                            {
                                this.OpenState = tmpData.OpenState;
                            }
                            // The first trait whose topic matches wins, and later traits with the
                            // same topic are not visited.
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
                            // If data is null, ToString throws here, and the catch moves on to the
                            // next trait.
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
            // Null means no trait has this topic, or no payload for a matching topic could be
            // parsed.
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

            // The argument is first matched as a ParameterID and, only when nothing matches, as a
            // topic. So one string can address a trait either way.
            List<EVESmartHomeTrait> traits = this.Traits.Where(x => x.ParameterID == parameterID).ToList();
            if (traits.Count == 0)
            {
                traits = this.Traits.Where(x => x.Topic == parameterID).ToList();
            }

            foreach (EVESmartHomeTrait trait in traits)
            {
                // Only OPEN_CLOSE traits take part. Traits of any other type are skipped, and
                // their presence alone never makes the result true.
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
                                // Success means a payload object existed. It holds even when
                                // OpenState was null and nothing changed.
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
                            // Parse failures, including null data, are swallowed, so the result
                            // simply stays false for this trait.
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

            // The result is true if any matched trait accepted the payload.
            return retValue;
        }

        public override bool UpdateValue(EVETraitType traitType, object data)
        {
            bool retValue = false;

            List<EVESmartHomeTrait> traits = this.Traits.Where(x => x.TraitType == traitType).ToList();
            foreach (EVESmartHomeTrait trait in traits)
            {
                // Each call overwrites the previous result, so only the last trait's outcome is
                // returned. Every trait of this type still gets the same data.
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
                // Only OPEN_CLOSE traits are stored. Any other type is silently ignored, so it can
                // never be found by later lookups.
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

                            // Every open/close trait maps to the same single OpenState list, so
                            // the key check stops a second trait from adding a duplicate
                            // "openStateValue" entry. An empty list still serializes as "[]" and
                            // is reported.
                            if (!stateValues.ContainsKey("openStateValue") && this.OpenState != null)
                            {
                                stateValues.Add("openStateValue", JsonConvert.SerializeObject(this.OpenState));
                            }

                            break;
                        case EVEStateFormatType.GOOGLE:

                            // The guard tests both "openState" and "openPercent", the keys the
                            // branches below may write, so a second open/close trait does not add
                            // the same entries again.
                            if (!stateValues.ContainsKey("openState") && !stateValues.ContainsKey("openPercent") && this.OpenState != null)
                            {
                                if (this.OpenState != null)
                                {
                                    // One entry is flattened into top-level "openPercent" and
                                    // optional "openDirection" keys. Several entries become a JSON
                                    // array string under "openState". An empty list adds nothing
                                    // at all.
                                    if (this.OpenState.Count == 1)
                                    {
                                        stateValues.Add("openPercent", this.OpenState.First().OpenPercent);

                                        // UNKNOWN directions are left out rather than reported.
                                        if (this.OpenState.First().OpenDirection != OpenDirectionType.UNKNOWN)
                                        {
                                            stateValues.Add("openDirection", this.OpenState.First().OpenDirection.ToString());
                                        }
                                    }
                                    else if (this.OpenState.Count > 1)
                                    {
                                        // The array is built by hand from each entry's ToJSON. For
                                        // two entries A and B, "[" gives "[A,B," and then "[A,B]"
                                        // once the trailing comma is cut.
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
                // Null values and keys other than "openStateValue" are ignored.
                if (item.Value != null)
                {
                    if (item.Key == "openStateValue")
                    {
                        try
                        {
                            // A string is read as a JSON array of OpenState. A list object is
                            // stored by reference, not copied. Other value types and parse errors
                            // leave the state unchanged.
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
