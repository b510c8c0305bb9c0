/*
 * Keeps a pergola's open/close state as a list of OpenState entries and moves it between incoming
 * data, outgoing MQTT messages and state dictionaries. The traits that AddTrait registers decide
 * which parameter IDs and topics the component answers to. AddTrait creates only OPEN_CLOSE
 * traits, and the update and state methods act only on those. Incoming data enters through
 * UpdateValue or UpdateTraitByTopic, and both replace the OpenState list when the payload carries
 * one. UpdateMqtt first runs UpdateValue and then wraps the whole current list into a message on
 * the first matching trait's topic. GetStates writes the list under the JALROVEX key
 * "openStateValue", which SetStates reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using jalrovex.SDK.EVE.MQTT;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentPergola : EVEComponentBase
    {
        #region Externe
        public override string UUID { get; set; } = "";

        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.PERGOLA;

        public override string ParameterID { get; set; } = "";

        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();

        public override EVEComponentName Name { get; set; } = new EVEComponentName();

        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();

        /// <summary>
        /// There is no setter, so one list instance lives as long as the component. AddTrait
        /// appends to it and every lookup filters it, so a trait added twice is matched twice.
        /// </summary>
        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();

        /// <summary>
        /// The JSON name matches the "openStateValue" key that GetStates and SetStates use. The
        /// list starts empty, but the public setter can set it to null, which is why GetStates
        /// checks it before use.
        /// </summary>
        [JsonProperty ("openStateValue")]
        public List<OpenState> OpenState { get; set; } = new List<OpenState> ();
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
                // This runs only after UpdateValue accepted the data. The lookup here uses
                // ParameterID alone, while UpdateValue also falls back to matching the topic. Data
                // accepted through a topic match therefore changes OpenState and still returns
                // null below.
                var traits = Traits.Where(x => x.ParameterID == parameterID).ToList();


                if (traits.Count > 0)
                {
                    // The message carries the whole current OpenState list rather than just what
                    // data held. It is sent at least once, is not retained, and uses the topic of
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

            // Null here means UpdateValue rejected the data: either no OPEN_CLOSE trait matched or
            // nothing could be parsed.
            return null;
        }

        /// <summary>
        /// Updates the mqtt.
        /// </summary>
        /// <param name="traitType">Trait type.</param>
        /// <param name="data">Data.</param>
        public override MqttMessage UpdateMqtt(EVETraitType traitType, object data)
        {
            // UpdateValue(EVETraitType) reports only the outcome for the last trait of this type,
            // and the message is built on the first such trait's topic.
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
            // Returns the result for the first trait whose topic matches and whose data handling
            // does not throw. Traits with other topics never touch the state.
            foreach (var trait in Traits)
            {
                if (trait.Topic == topic)
                {
                    // A payload that is already the right object type is applied directly, with no
                    // JSON step.
                    if (data is EVEComponentOpenCloseMqttPayload)
                    {
                        try
                        {
                            var valuePayload = data as EVEComponentOpenCloseMqttPayload;


                            if (valuePayload != null)
                            {
                                // A payload whose list is null leaves the current OpenState in
                                // place but is still returned as the result's Value.
                                if (valuePayload.OpenState != null)
                                {
                                    this.OpenState = valuePayload.OpenState;
                                }
                            }

                            var result = new UpdateTraitInfo() { ID = trait.ParameterID, TraitType = trait.TraitType, Value = valuePayload };


                            return result;

                        }
                            catch(Exception e){
                            continue;
                        }

                    }

                    // Any other data is converted to text and parsed as JSON. Null data throws on
                    // ToString, and the empty catch absorbs it, so the loop tries the next trait
                    // with the same topic.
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

                        // If the text parses to null, a result is still returned, with a null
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
            // This becomes true once any OPEN_CLOSE trait accepts the data. Parse errors are
            // swallowed and leave it false.
            var result = false;

            // Parameter IDs take precedence, and the topic is tried only when no trait has this
            // ID. For example, with one trait whose ID is "p1" and topic is "t1", both "p1" and
            // "t1" select it. A second trait whose ID is "t1" would win over that topic match.
            var traits = Traits.Where(x => x.ParameterID == parameterID).ToList();
            if (traits.Count == 0)
            {
                traits = Traits.Where(x => x.Topic == parameterID).ToList();
            }

            foreach (var trait in traits)
            {

                // Traits of any other type are skipped, so data for them leaves the result false.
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

                                // Set to true even when the payload's list was null and nothing
                                // changed.
                                result = true;
                            }

                            // Skips the JSON step below, which would otherwise try to parse the
                            // payload object's ToString text.
                            continue;
                        }
                        catch (Exception e)
                        {
                            continue;
                        }

                    }

                    try
                    {

                        // Text that is not valid JSON for the payload throws here; the result then
                        // keeps whatever value it had.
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
            // Each trait of this type has its ParameterID passed back to UpdateValue(string), and
            // the result is overwritten on every pass. The last call therefore decides the return
            // value, and having no trait of this type gives false.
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

            // Only OPEN_CLOSE creates a trait, and any other type is ignored without error. There
            // is no duplicate check, so two calls add two traits.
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
            // Every OPEN_CLOSE trait reaches the switch, but the key checks add the state only
            // once. With no OPEN_CLOSE trait, or an unhandled format, the dictionary stays empty.
            var states = new Dictionary<string, object>();

            foreach (var trait in Traits)
            {
                if (trait.TraitType == EVETraitType.OPEN_CLOSE)
                {
                    switch (formatType)
                    {
                        case EVEStateFormatType.JALROVEX:
                            // The JALROVEX value is the whole list serialized as a single JSON
                            // string, the same form SetStates turns back into a list.
                            if (!states.ContainsKey("openStateValue"))
                            {
                                if (this.OpenState != null)
                                {
                                    states.Add("openStateValue", JsonConvert.SerializeObject(this.OpenState));
                                }
                            }

                            break;

                        case EVEStateFormatType.GOOGLE:
                            // This guard looks at both "openState" and "openPercent", so several
                            // OPEN_CLOSE traits add the state only once.
                            if (!states.ContainsKey("openState") && !states.ContainsKey("openPercent"))
                            {
                                if (this.OpenState != null)
                                {
                                    if (this.OpenState != null)
                                    {
                                        // One entry produces flat keys: openPercent with the
                                        // entry's percent, and openDirection as the enum name,
                                        // left out when it is UNKNOWN. An empty list adds nothing.
                                        if (this.OpenState.Count == 1)
                                        {
                                            states.Add("openPercent", this.OpenState.First().OpenPercent);
                                            if (this.OpenState.First().OpenDirection != OpenDirectionType.UNKNOWN)
                                            {
                                                states.Add("openDirection", this.OpenState.First().OpenDirection.ToString());
                                            }

                                        }
                                        else if (this.OpenState.Count > 1)
                                        {
                                            // Several entries are joined into JSON array text from
                                            // each entry's ToJSON. For entries a and b, the text
                                            // grows to "[a,b,"; the last comma is then cut and "]"
                                            // appended, giving "[a,b]".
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

                                            // The array is stored as a string, not as a list.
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


            // Only the "openStateValue" key is read. Other keys and null values are skipped.
            foreach (var pair in states)
            {
                if (pair.Value != null)
                {

                    if (pair.Key == "openStateValue")
                    {

                        // A failed parse is swallowed by the empty catch and leaves OpenState
                        // unchanged.
                        try
                        {
                            // Accepts either the JSON string that GetStates produces or a list
                            // object, which is assigned by reference. A value of any other type is
                            // ignored.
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
