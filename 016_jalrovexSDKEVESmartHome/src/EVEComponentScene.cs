/*
 * Holds a scene component's single play flag and translates it between incoming values, MQTT
 * messages and state dictionaries. AddTrait creates only SCENE traits, and those traits decide
 * which parameter IDs and topics the component answers to. UpdateValue is where data is parsed
 * into PlayValue. UpdateMqtt and UpdateTraitByTopic both go through it before building their
 * output. GetStates exports the flag under "playValue" for the JALROVEX format only, and SetStates
 * reads that key back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using jalrovex.SDK.EVE.MQTT;
using System.Text;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentScene : EVEComponentBase
    {
        #region Externe
        public override string UUID { get; set; } = "";

        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.SCENE;

        public override string ParameterID { get; set; } = "";

        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();

        public override EVEComponentName Name { get; set; } = new EVEComponentName();

        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();

        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();

        /// <summary>
        /// Defaults to false. Its JSON name equals the key that GetStates and SetStates use.
        /// </summary>
        [JsonProperty (PropertyName = "playValue")]
        public bool PlayValue { get; set; }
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
            // UpdateValue may match the ID as a topic, but the lookup below uses ParameterID only.
            // In that case PlayValue has changed and the method still returns null.
            if (UpdateValue(parameterID, data))
            {
                var traits = Traits.Where(x => x.ParameterID == parameterID).ToList();
                if (traits.Count > 0)
                {
                    // The payload is the raw text of data, UTF-8 encoded, not the normalized
                    // PlayValue. Passing the int 1 sends "1", and passing true sends "True".
                    var resultMqttMessage = new MqttMessage()
                    {
                        Payload = Encoding.UTF8.GetBytes(data.ToString()),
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

        /// <summary>
        /// Updates the mqtt.
        /// </summary>
        /// <param name="traitType">Trait type.</param>
        /// <param name="data">Data.</param>
        public override MqttMessage UpdateMqtt(EVETraitType traitType, object data)
        {
            // The flag from UpdateValue(EVETraitType) reflects only the last trait of this type,
            // while the topic comes from the first such trait.
            if (UpdateValue(traitType, data))
            {
                var traits = Traits.Where(x => x.TraitType == traitType).ToList();
                if (traits.Count > 0)
                {
                    var resultMqttMessage = new MqttMessage()
                    {
                        Payload = Encoding.UTF8.GetBytes(data.ToString()),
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


            // Returns a result for the first trait with this topic that accepts the data. The
            // update goes by the trait's type, so the ID of every SCENE trait is processed, not
            // only this topic's.
            foreach (var trait in Traits)
            {
                if (trait.Topic == topic)
                {
                    if (UpdateValue(trait.TraitType, data))
                    {
                        // Value is always the constant true, not the new PlayValue, so an input of
                        // "false" still reports true.
                        var result = new UpdateTraitInfo() { ID = trait.ParameterID, TraitType = trait.TraitType, Value = true };


                        return result;
                    }

                  


                }
            }
            // Null means no trait has this topic or the data could not be parsed.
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
            var result = false;

            // ID matches take precedence; the topic is tried only when no trait carries this ID.
            var traits = Traits.Where(x => x.ParameterID == parameterID).ToList();
            if (traits.Count == 0)
            {
                traits = Traits.Where(x => x.Topic == parameterID).ToList();
            }

            foreach (var trait in traits)
            {

                // Only SCENE traits are acted on; others leave the result false.
                if (trait.TraitType == EVETraitType.SCENE)
                {
                    // Null data throws on ToString, and the empty catch leaves the result false
                    // and PlayValue unchanged.
                    try
                    {
                        bool dataSceneState = false;
                           
                        // bool.TryParse accepts "true" or "false" in any letter case, with
                        // surrounding whitespace. Otherwise only the exact text "1" or "0" counts.
                        // For example, the int 0 gives "0" and sets false, while "2" or "yes"
                        // change nothing and return false.
                        if (bool.TryParse(data.ToString(), out dataSceneState))
                        {
                            this.PlayValue = dataSceneState;
                            result = true;
                        }
                        else
                        {
                            if (data.ToString() == "1")
                            {
                                this.PlayValue = true;
                                result = true;
                            }
                            else if (data.ToString() == "0")
                            {
                                this.PlayValue = false;
                                result = true;
                            }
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
            var result = false;

            var traits = Traits.Where(x => x.TraitType == traitType).ToList();

            foreach (var trait in traits)
            {
                // The result is overwritten on each pass, so the last trait's call decides the
                // return value. Having no trait of this type gives false.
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
            // Chains to the longer overloads, which fill in an empty ID and an empty topic.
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

            // Only SCENE creates a trait; other types are ignored and duplicates are not checked.
            switch (traitType)
            {

                case EVETraitType.SCENE:
                    Traits.Add(new EveSmartHomeTraitScene() { ParameterID = ID, Topic = topic });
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
            // The key check keeps several SCENE traits from adding playValue twice. Unlike the
            // open/close components, the value is the bool itself, not a string. The GOOGLE format
            // adds nothing, so it returns an empty dictionary.
            var states = new Dictionary<string, object>();

            foreach (var trait in Traits)
            {
                if (trait.TraitType == EVETraitType.SCENE)
                {
                    switch (formatType)
                    {
                        case EVEStateFormatType.JALROVEX:
                            if (!states.ContainsKey("playValue"))
                            {
                                states.Add("playValue", this.PlayValue);
                            }

                            break;

                        case EVEStateFormatType.GOOGLE:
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


            foreach (var pair in states)
            {
                if (pair.Key == "playValue")
                {
                    bool sceneState;

                    // The value goes through ToString and bool.TryParse, so both a bool and its
                    // text form work. Unlike in UpdateValue, "1" and "0" are not accepted here,
                    // and unparsable or null values leave PlayValue unchanged.
                    if (pair.Value != null && bool.TryParse(pair.Value.ToString(), out sceneState))
                    {
                        this.PlayValue = sceneState;
                    }
                }
            }
        }

        #endregion
        #endregion
    }
}
