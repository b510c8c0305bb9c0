/*
 * Keeps a shutter's open/close state as a list of OpenState entries and exchanges it with MQTT
 * messages, JSON text and state dictionaries. AddTrait registers only OPEN_CLOSE traits, which
 * bind parameter IDs and topics to the component. Incoming values pass through UpdateValue or
 * UpdateTraitByTopic and replace the list when the payload carries one. UpdateMqtt calls
 * UpdateValue first, then sends the whole current list on the first matching trait's topic.
 * GetStates exports the list in the JALROVEX or GOOGLE shape, and SetStates reads only the
 * JALROVEX key back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using jalrovex.SDK.EVE.MQTT;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentShutter:EVEComponentBase
    {
        #region Externe
        public override string UUID { get; set; } = "";

        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.SHUTTER;

        public override string ParameterID { get; set; } = "";

        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();

        public override EVEComponentName Name { get; set; } = new EVEComponentName();

        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();

        /// <summary>
        /// This getter-only list is the single trait store that AddTrait fills and every lookup
        /// filters. A duplicate entry is matched once per copy.
        /// </summary>
        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();

        /// <summary>
        /// Its JSON name is the same "openStateValue" key that GetStates writes and SetStates
        /// reads. The public setter can make it null, which GetStates guards against.
        /// </summary>
        [JsonProperty ("openStateValue")]
        public List<OpenState> OpenState { get; set; } = new List<OpenState>();
        #endregion
        #region CONSTRUCTOR
        #endregion
        #region DESTRUCTOR
        #endregion

        #region METHODS
        #region UpdateMqtt
        /// <summary>
        /// Updates the mqtt.
        /// </summary>
        /// <param name="parameterID">Parameter identifier.</param>
        /// <param name="data">Data.</param>
        public override MqttMessage UpdateMqtt(string parameterID, object data)
        {


            // RESULT
            if (UpdateValue(parameterID, data))
            {
                // Reached only when UpdateValue accepted the data. UpdateValue can also match the
                // argument as a topic, but this lookup uses ParameterID only, so a topic match
                // yields null even though the state changed.
                var traits = Traits.Where(x => x.ParameterID == parameterID).ToList();


                if (traits.Count > 0)
                {
                    // Wraps the entire OpenState list, not only the incoming part, into the
                    // payload. It is sent with at-least-once delivery, no retain, and the topic of
                    // the first trait with this ID.
                    var resultMqttMessage = new MqttMessage()
                    {
                        Payload = new EVEComponentOpenCloseMqttPayload()
                        {
                            OpenState = this.OpenState
                        }.ToByteArray(),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = traits.First().Topic
                    };

                    return resultMqttMessage;
                }

                return null;

            }

            // Null means no OPEN_CLOSE trait accepted the data.
            return null;
        }

        /// <summary>
        /// Updates the mqtt.
        /// </summary>
        /// <param name="traitType">Trait type.</param>
        /// <param name="data">Data.</param>
        public override MqttMessage UpdateMqtt(EVETraitType traitType, object data)
        {
            // The trait-type overload of UpdateValue returns only the last trait's outcome, and
            // the message goes to the first trait's topic.
            if (UpdateValue(traitType, data))
            {
                var traits = Traits.Where(x => x.TraitType == traitType).ToList();
                if (traits.Count > 0)
                {
                    var resultMqttMessage = new MqttMessage()
                    {
                        Payload = new EVEComponentOpenCloseMqttPayload()
                        {
                            OpenState = this.OpenState
                        }.ToByteArray(),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = traits.First().Topic
                    };

                    return resultMqttMessage;
                }


                return null;

            }

            return null;
        }
        #endregion

        #region UpdateTraitByTopic
        /// <summary>
        /// Updates the trait by topic.
        /// </summary>
        /// <returns>The trait by topic.</returns>
        /// <param name="topic">Topic.</param>
        /// <param name="data">Data.</param>
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            // Stops at the first trait with this topic whose handling does not throw. State is
            // touched only for matching topics.
            foreach (var trait in Traits)
            {
                if (trait.Topic == topic)
                {
                    // An object that is already the payload type is used as is.
                    if (data is EVEComponentOpenCloseMqttPayload)
                    {
                        try
                        {
                            var valuePayload = data as EVEComponentOpenCloseMqttPayload;


                            if (valuePayload != null)
                            {
                                // A null list in the payload keeps the old OpenState, yet the
                                // payload is still returned as the Value.
                                if (valuePayload.OpenState != null)
                                {
                                    this.OpenState = valuePayload.OpenState;
                                }
                            }

                            var result = new UpdateTraitInfo() { ID = trait.ParameterID, TraitType = trait.TraitType, Value = valuePayload };


                            return result;

                        }
                        catch (Exception e)
                        {
                            continue;
                        }

                    }

                    // Other data is parsed from its ToString text. A null data throws on ToString,
                    // and the empty catch lets the loop go on to the next trait with the same
                    // topic.
                    try
                    {

                        var resultPayload = JsonConvert.DeserializeObject<EVEComponentOpenCloseMqttPayload>(data.ToString());

                        if (resultPayload != null)
                        {
                            if (resultPayload.OpenState != null)
                            {
                                this.OpenState = resultPayload.OpenState;
                            }
                        }

                        // A JSON text that parses to null still produces a result, with a null
                        // Value and OpenState unchanged.
                        var result = new UpdateTraitInfo() { ID = trait.ParameterID, TraitType = trait.TraitType, Value = resultPayload };


                        return result;

                    }
                    catch (Exception e)
                    {
                    }

                }
            }
            // Null means no trait has this topic or every attempt for it threw.
            return null;
        }
        #endregion

        #region UpdateValue by ParameterID
        /// <summary>
        /// Updates the value.
        /// </summary>
        /// <returns><c>true</c>, if value was updated, <c>false</c> otherwise.</returns>
        /// <param name="parameterID">Parameter identifier.</param>
        /// <param name="data">Data.</param>
        public override bool UpdateValue(string parameterID, object data)
        {
            // Turns true once any OPEN_CLOSE trait accepts the data; swallowed parse errors leave
            // it false.
            var result = false;

            // An ID match wins, and the topic is consulted only when no trait has this ID. For
            // example, "s1" and "s1/topic" both select a trait with that ID and topic, unless
            // another trait has the ID "s1/topic".
            var traits = Traits.Where(x => x.ParameterID == parameterID).ToList();
            if (traits.Count == 0)
            {
                traits = Traits.Where(x => x.Topic == parameterID).ToList();
            }

            foreach (var trait in traits)
            {

                // Traits of other types are passed over without changing the result.
                if (trait.TraitType == EVETraitType.OPEN_CLOSE)
                {
                    if (data is EVEComponentOpenCloseMqttPayload)
                    {
                        try
                        {
                            var valuePayload = data as EVEComponentOpenCloseMqttPayload;


                            if (valuePayload != null)
                            {
                                if (valuePayload.OpenState != null)
                                {
                                    this.OpenState = valuePayload.OpenState;
                                }

                                // Set even when the payload list was null and OpenState kept its
                                // old value.
                                result = true;
                            }

                            // Prevents the payload object from also being fed to the JSON parser
                            // below as text.
                            continue;
                        }
                        catch (Exception e)
                        {
                            continue;
                        }

                    }

                    try
                    {

                        // Invalid JSON throws and is swallowed, leaving the result as it was.
                        var resultPayload = JsonConvert.DeserializeObject<EVEComponentOpenCloseMqttPayload>(data.ToString());

                        if (resultPayload != null)
                        {
                            if (resultPayload.OpenState != null)
                            {
                                this.OpenState = resultPayload.OpenState;
                            }


                            result = true;
                        }
                    }
                    catch (Exception e)
                    {
                    }

                }
            }

            return result;
        }
        #endregion

        #region UpdateValue by TraitType
        /// <summary>
        /// Processes the traits.
        /// </summary>
        /// <returns><c>true</c>, if traits was processed, <c>false</c> otherwise.</returns>
        /// <param name="traitType">Trait type.</param>
        /// <param name="data">Data.</param>
        public override bool UpdateValue(EVETraitType traitType, object data)
        {
            // Each trait of this type is routed back through UpdateValue(string) by its
            // ParameterID. Because the result is replaced on every pass, the final trait decides
            // the answer, and an empty match list returns false.
            var result = false;

            var traits = Traits.Where(x => x.TraitType == traitType).ToList();

            foreach (var trait in traits)
            {
                result = UpdateValue(trait.ParameterID, data);
            }

            return result;
        }
        #endregion

        #region AddTrait
        /// <summary>
        /// Adds the trait.
        /// </summary>
        /// <param name="traitType">Trait type.</param>
        public override void AddTrait(EVETraitType traitType)
        {
            // Chains to the three-argument overload with an empty ID and an empty topic.
            AddTrait(traitType, "");
        }

        /// <summary>
        /// Adds the trait.
        /// </summary>
        /// <param name="traitType">Trait type.</param>
        /// <param name="ID">I.</param>
        public override void AddTrait(EVETraitType traitType, string ID)
        {
            AddTrait(traitType, ID, "");
        }

        /// <summary>
        /// Adds the trait.
        /// </summary>
        /// <param name="traitType">Trait type.</param>
        /// <param name="ID">I.</param>
        /// <param name="topic">Topic.</param>
        public override void AddTrait(EVETraitType traitType, string ID, string topic)
        {

            // Only OPEN_CLOSE adds a trait; any other type is silently ignored, and repeated calls
            // add repeated traits.
            switch (traitType)
            {
                case EVETraitType.OPEN_CLOSE:
                    Traits.Add(new EveSmartHomeTraitOpenClose() { ParameterID = ID, Topic = topic });
                    break;
            }
        }
        #endregion

        #region GetStates
        /// <summary>
        /// Gets the states.
        /// </summary>
        /// <returns>The states.</returns>
        /// <param name="formatType">Format type.</param>
        public override Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX)
        {
            // The key checks let the state enter the dictionary once however many OPEN_CLOSE
            // traits exist. No such trait means an empty result.
            var states = new Dictionary<string, object>();

            foreach (var trait in Traits)
            {
                if (trait.TraitType == EVETraitType.OPEN_CLOSE)
                {
                    switch (formatType)
                    {
                        case EVEStateFormatType.JALROVEX:
                            // Stores the list as one JSON string, the shape SetStates parses back.
                            if (!states.ContainsKey("openStateValue"))
                            {
                                if (this.OpenState != null)
                                {
                                    states.Add("openStateValue", JsonConvert.SerializeObject(this.OpenState));
                                }
                            }

                            break;

                        case EVEStateFormatType.GOOGLE:
                            // The guard checks both "openState" and "openPercent", so repeated
                            // OPEN_CLOSE traits add no key twice.
                            if (!states.ContainsKey("openState") && !states.ContainsKey("openPercent"))
                            {
                                if (this.OpenState != null)
                                {
                                    if (this.OpenState != null)
                                    {
                                        // A single entry becomes openPercent plus openDirection as
                                        // the enum's name, skipped when UNKNOWN. An empty list
                                        // adds neither key.
                                        if (this.OpenState.Count == 1)
                                        {
                                            states.Add("openPercent", this.OpenState.First().OpenPercent);
                                            if (this. OpenState.First().OpenDirection != OpenDirectionType.UNKNOWN)
                                            {
                                                states.Add("openDirection", this.OpenState.First().OpenDirection.ToString());
                                            }

                                        }
                                        else if (this.OpenState.Count > 1)
                                        {
                                            // Two or more entries are concatenated from their
                                            // ToJSON text with commas. For three entries x, y and
                                            // z this builds "[x,y,z," and then trims the final
                                            // comma before closing, giving "[x,y,z]".
                                            var openStatesResult = "[";

                                            foreach (var openState in this.OpenState)
                                            {
                                                openStatesResult += openState.ToJSON() + ",";
                                            }

                                            if (this.OpenState.Count > 0)
                                            {
                                                openStatesResult = openStatesResult.Substring(0, openStatesResult.Length - 1);
                                            }

                                            openStatesResult += "]";

                                            // Kept as text rather than a list object.
                                            states.Add("openState", openStatesResult);
                                        }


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
        /// Sets the states.
        /// </summary>
        /// <param name="states">States.</param>
        public override void SetStates(Dictionary<string, object> states)
        {


            // Only a non-null value under "openStateValue" is used; every other pair is ignored.
            foreach (var pair in states)
            {
                if (pair.Value != null)
                {

                    if (pair.Key == "openStateValue")
                    {

                        // A parse failure lands in the empty catch and keeps the existing
                        // OpenState.
                        try
                        {
                            // A string is parsed as the JSON list that GetStates writes, and a
                            // list object is taken by reference. Values of other types change
                            // nothing.
                            if (pair.Value is string)
                            {
                                this.OpenState = JsonConvert.DeserializeObject<List<OpenState>>(pair.Value.ToString());
                            }
                            else if (pair.Value is List<OpenState>)
                            {
                                this.OpenState = pair.Value as List<OpenState>;
                            }
                        }
                        catch (Exception e)
                        {

                        }
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
