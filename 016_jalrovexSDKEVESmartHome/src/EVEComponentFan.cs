/*
 * Models a fan as a list of typed traits, each carrying a parameter ID and an MQTT topic, and
 * converts value changes into outbound MQTT messages or inbound update records. The AddTrait
 * overloads create trait objects for four supported types and ignore all others. Both publishing
 * paths and the topic-driven path funnel into UpdateValue by trait type, which delegates to
 * UpdateValue by parameter ID. Output is produced only when that chain reports a change. The
 * shared Traits list, searched in insertion order, is the state every method works on.
 */
using jalrovex.SDK.EVE.MQTT;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentFan : EVEComponentBase
    {
        /// <summary>
        /// Returns null unless UpdateValue reports a change and some trait's ParameterID equals the
        /// argument exactly.
        /// </summary>
        public override MqttMessage UpdateMqtt(string parameterID, object data)
        {
            if (UpdateValue(parameterID, data))
            {
                // The fallback to Topic that UpdateValue performs is not repeated here, so a
                // string that matches only a topic yields no message. With duplicate IDs, the
                // earliest trait's topic is used.
                var traits = Traits.Where(x => x.ParameterID == parameterID).ToList();

                if (traits.Count > 0)
                {
                    // data.ToString() is encoded as UTF-8, so true is sent as "True". A null data
                    // would throw. Because delivery is AtLeastOnce, receivers may see the same
                    // value twice, and with Retain off, late subscribers get nothing until the
                    // next publish.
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
        /// Publishes by trait type. Of all traits of this type, only the first added supplies the
        /// topic.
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
        /// The first trait in insertion order that has the topic and whose type-level update
        /// reports a change determines the record. A trait whose update reports no change is
        /// skipped, and the scan continues.
        /// </summary>
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            foreach (var t in this.Traits)
            {
                if (t.Topic == topic)
                {
                    if (UpdateValue(t.TraitType, data))
                    {
                        // The record carries the incoming data unchanged, under the trait's
                        // ParameterID and type.
                        object update = data;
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
        /// ParameterID matches take priority, and Topic is searched only if none match, so a string
        /// equal to one trait's ID and another trait's topic resolves to the ID match.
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
        /// Every type goes through the default branch and is resolved by the trait's ParameterID.
        /// Traits sharing an ID, including the empty default, are all matched together by that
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
                        // The assignment replaces earlier results, so with several traits of one
                        // type, the last trait decides the return value.
                        updated = UpdateValue(t.ParameterID, data);
                        break;
                }
            }
            return updated;
        }
        /// <summary>
        /// Defaults the ID and the topic to "" through the chained overloads.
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
            // Only FAN_SPEED, MODES, ON_OFF and TOGGLES create a trait. Any other type falls to
            // default and adds nothing, and repeated types are stored again as duplicates.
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
        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.FAN;
        public override string ParameterID { get; set; } = "";
        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();
        public override EVEComponentName Name { get; set; } = new EVEComponentName();
        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();
        /// <summary>
        /// Get-only, but the list is mutated in place, and AddTrait depends on that.
        /// </summary>
        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();
    }
}
