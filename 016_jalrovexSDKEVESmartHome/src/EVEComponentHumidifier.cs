/*
 * Models a humidifier as a list of typed traits, each bound to a parameter ID and an MQTT topic,
 * and converts value changes into MQTT messages or topic-driven update records. AddTrait builds
 * traits for six supported types after its shorter overloads default the ID and topic to empty
 * strings. Both publishing paths and topic handling go through UpdateValue by trait type, which
 * defers to UpdateValue by parameter ID for each trait. Output appears only when that chain
 * reports a change. The Traits list is the state all these methods share, and it is searched in
 * insertion order.
 */
using jalrovex.SDK.EVE.MQTT;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentHumidifier : EVEComponentBase
    {
        /// <summary>
        /// Returns a message only when UpdateValue reports a change and a trait with exactly this
        /// ParameterID exists; otherwise it returns null.
        /// </summary>
        public override MqttMessage UpdateMqtt(string parameterID, object data)
        {
            if (UpdateValue(parameterID, data))
            {
                // The Topic fallback in UpdateValue has no counterpart here, so a string that
                // matched only a topic leads to null. Among traits with the same ID, the first
                // added supplies the topic.
                var traits = Traits.Where(x => x.ParameterID == parameterID).ToList();

                if (traits.Count > 0)
                {
                    // The payload is data.ToString() in UTF-8, so 55.5 is sent as its
                    // culture-formatted text, and a null data throws. AtLeastOnce may deliver a
                    // value more than once, and Retain false means new subscribers do not receive
                    // it.
                    return new MqttMessage
                    {
                        Payload = Encoding.UTF8.GetBytes(data.ToString()),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = traits.First().Topic
                    };
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Looks up by trait type. Only the first trait of that type gives the topic, even if
        /// several were updated.
        /// </summary>
        public override MqttMessage UpdateMqtt(EVETraitType traitType, object data)
        {
            if (UpdateValue(traitType, data))
            {
                var traits = Traits.Where(x => x.TraitType == traitType).ToList();
                if (traits.Count > 0)
                {
                    return new MqttMessage
                    {
                        Payload = Encoding.UTF8.GetBytes(data.ToString()),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = traits.First().Topic
                    };
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Returns a record for the first trait, in insertion order, whose topic matches and whose
        /// type-level update reports a change. Other candidates are tried in turn, and null means
        /// none qualified.
        /// </summary>
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            foreach (var t in this.Traits)
            {
                if (t.Topic == topic)
                {
                    // The update applies to every trait of this type, not just the one found by
                    // topic. A trait added with no topic has "", which an empty incoming topic
                    // matches.
                    if (UpdateValue(t.TraitType, data))
                    {
                        object update = null;
                        var newTrait = new UpdateTraitInfo()
                        {
                            ID = t.ParameterID,
                            TraitType = t.TraitType,
                            Value = update
                        };
                        return newTrait;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Tries ParameterID first and searches Topic only if no ID matched. For example, with
        /// traits of ID "sp" and topic "hum/set", a call with "hum/set" reaches the topic branch.
        /// </summary>
        public override bool UpdateValue(string parameterID, object data)
        {
            bool updated = false;

            var traits = Traits.Where(x => x.ParameterID == parameterID).ToList();

            if (traits.Count == 0)
            {
                traits = Traits.Where(x => x.Topic == parameterID).ToList();
            }

            foreach (var t in traits)
            {
            }
            return updated;
        }
        /// <summary>
        /// Every type takes the default branch, which resolves each trait by its ParameterID.
        /// Traits with an equal ID, such as the empty default, are all matched by that call.
        /// </summary>
        public override bool UpdateValue(EVETraitType traitType, object data)
        {
            bool updated = false;
            var traits = Traits.Where(x => x.TraitType == traitType).ToList();
            foreach (var t in traits)
            {
                switch (t.TraitType)
                {
                    default:
                        updated = UpdateValue(t.ParameterID, data);
                        break;
                }
            }
            // The value returned is the last trait's result, because each iteration overwrites the
            // flag.
            return updated;
        }
        /// <summary>
        /// Both short overloads chain to the three-argument form with "" for the missing ID and
        /// topic.
        /// </summary>
        public override void AddTrait(EVETraitType traitType)
        {
            AddTrait(traitType, "");
        }
        public override void AddTrait(EVETraitType traitType, string ID)
        {
            AddTrait(traitType, ID, "");
        }
        public override void AddTrait(EVETraitType traitType, string ID, string topic)
        {
            // Six types are accepted: FAN_SPEED, HUMIDITY_SETTINGS, MODES, ON_OFF, START_STOP and
            // TOGGLES. Anything else adds nothing, and repeated types are kept as duplicates.
            switch (traitType)
            {
                case EVETraitType.FAN_SPEED:
                    Traits.Add(new EveSmartHomeTraitFanSpeed { ParameterID = ID, Topic = topic });
                    return;
                case EVETraitType.HUMIDITY_SETTINGS:
                    Traits.Add(new EveSmartHomeTraitHumiditySettings { ParameterID = ID, Topic = topic });
                    return;
                case EVETraitType.MODES:
                    Traits.Add(new EveSmartHomeTraitModes { ParameterID = ID, Topic = topic });
                    return;
                case EVETraitType.ON_OFF:
                    Traits.Add(new EveSmartHomeTraitOnOff { ParameterID = ID, Topic = topic });
                    return;
                case EVETraitType.START_STOP:
                    Traits.Add(new EveSmartHomeTraitStartStop { ParameterID = ID, Topic = topic });
                    return;
                case EVETraitType.TOGGLES:
                    Traits.Add(new EveSmartHomeTraitToggles { ParameterID = ID, Topic = topic });
                    return;
                default:
                    return;
            }
        }
        public override Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX)
        {
            Dictionary<string, object> states = new Dictionary<string, object>();

            foreach (var t in this.Traits)
            {
            }
            return states;
        }
        public override void SetStates(Dictionary<string, object> states)
        {
            foreach (var s in states)
            {
            }
        }

        public override string UUID { get; set; } = "";
        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.HUMIDIFIER;
        public override string ParameterID { get; set; } = "";
        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();
        public override EVEComponentName Name { get; set; } = new EVEComponentName();
        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();
        /// <summary>
        /// The list is get-only but changed in place through AddTrait.
        /// </summary>
        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();
    }
}
