/*
 * Models a range hood as a list of traits, each tying a trait type to a parameter ID and an MQTT
 * topic, and turns value changes into MQTT messages or topic-driven update records. Traits are
 * created by AddTrait, whose overloads supply empty ID and topic defaults and whose switch accepts
 * four trait types. Publishing and topic handling both call UpdateValue by trait type, which
 * resolves each trait through UpdateValue by parameter ID. Output is produced only when that chain
 * reports a change. All lookups scan the shared Traits list in insertion order.
 */
using jalrovex.SDK.EVE.MQTT;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentHood : EVEComponentBase
    {
        /// <summary>
        /// Publishes a change for one parameter ID. It gives null when UpdateValue reports no
        /// change, or when no trait has that exact ID.
        /// </summary>
        public override MqttMessage UpdateMqtt(string parameterID, object data)
        {
            if (UpdateValue(parameterID, data))
            {
                // Unlike UpdateValue, there is no Topic fallback here, so an argument that matched
                // only a topic produces null. With several traits on one ID, the first one added
                // supplies the topic.
                var traits = Traits.Where(x => x.ParameterID == parameterID).ToList();

                if (traits.Count > 0)
                {
                    // The payload is the UTF-8 bytes of data.ToString(), so 3 becomes "3", and a
                    // null data throws. AtLeastOnce can deliver duplicates, and Retain false keeps
                    // the broker from replaying this value to later subscribers.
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
        /// Publishes by trait type, using the topic of the first trait of that type, even when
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
        /// Scans the traits in insertion order and stops at the first one with this topic whose
        /// type-level update reports a change. It returns null when none qualifies.
        /// </summary>
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            foreach (var t in this.Traits)
            {
                if (t.Topic == topic)
                {
                    // The update is applied to the whole trait type, so other traits of the same
                    // type are affected too. Traits added without a topic all share "", which an
                    // empty incoming topic matches.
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
        /// Looks up by ParameterID. Only when nothing matches is the same string tried as a Topic,
        /// so IDs shadow topics with the same text.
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
        /// The default-only switch sends every type the same way, delegating by each trait's
        /// ParameterID. Traits that share an ID, such as the empty default, are all matched by one
        /// call.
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
            // updated holds only the last trait's result, since each pass overwrites it. For
            // example, true then false gives false.
            return updated;
        }
        /// <summary>
        /// These overloads chain down to the three-argument form, defaulting the missing ID and
        /// topic to "".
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
            // FAN_SPEED, MODES, ON_OFF and TOGGLES are accepted. Other types return without adding
            // anything, and a repeated type adds a second trait.
            switch (traitType)
            {
                case EVETraitType.FAN_SPEED:
                    Traits.Add(new EveSmartHomeTraitFanSpeed { ParameterID = ID, Topic = topic });
                    return;
                case EVETraitType.MODES:
                    Traits.Add(new EveSmartHomeTraitModes { ParameterID = ID, Topic = topic });
                    return;
                case EVETraitType.ON_OFF:
                    Traits.Add(new EveSmartHomeTraitOnOff { ParameterID = ID, Topic = topic });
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
        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.HOOD;
        public override string ParameterID { get; set; } = "";
        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();
        public override EVEComponentName Name { get; set; } = new EVEComponentName();
        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();
        /// <summary>
        /// The get-only list is still mutated in place by AddTrait.
        /// </summary>
        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();
    }
}
