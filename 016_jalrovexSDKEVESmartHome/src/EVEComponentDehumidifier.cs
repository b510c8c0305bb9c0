/*
 * Models a dehumidifier as a list of traits, each pairing a trait type with a parameter ID and an
 * MQTT topic, and turns value updates into MQTT messages or update records. Traits enter through
 * the AddTrait overloads, which default the ID and topic to empty strings before a type switch
 * creates the matching trait object. Updates run from UpdateMqtt or UpdateTraitByTopic into
 * UpdateValue by trait type, which passes each matching trait on to UpdateValue by parameter ID. A
 * message or record is built only when that chain reports a change. Every lookup reads the same
 * Traits list in insertion order, so traits must be added before updates can find them.
 */
using jalrovex.SDK.EVE.MQTT;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentDehumidifier : EVEComponentBase
    {
        /// <summary>
        /// Sends a change addressed by parameter ID. It returns a message only when UpdateValue
        /// reports a change and a trait with that exact ID exists; otherwise it returns null.
        /// </summary>
        public override MqttMessage UpdateMqtt(string parameterID, object data)
        {
            if (UpdateValue(parameterID, data))
            {
                // Only ParameterID is matched here, not the Topic fallback that UpdateValue uses.
                // A call whose string matched a trait only by topic therefore ends with an empty
                // list and returns null. If several traits share the ID, the topic of the one
                // added first is used.
                var traits = Traits.Where(x => x.ParameterID == parameterID).ToList();

                if (traits.Count > 0)
                {
                    // The payload is the UTF-8 text of data.ToString(), so the value 45 goes out
                    // as the bytes of "45", and a null data throws here. AtLeastOnce lets the
                    // broker redeliver, so subscribers may see the same value twice. Retain false
                    // means clients that subscribe later do not receive this value.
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
        /// Works like the parameter ID overload, but the lookup is by trait type. When several
        /// traits share a type, only the first one's topic is published, even though UpdateValue
        /// visited all of them.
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
        /// Maps an incoming topic back to a trait. It scans in insertion order and returns a record
        /// for the first trait whose topic matches and whose type-level update reports a change. It
        /// returns null if no trait passes both tests.
        /// </summary>
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            foreach (var t in this.Traits)
            {
                if (t.Topic == topic)
                {
                    // The update runs for the whole trait type, so every trait of that type is
                    // touched, not only the one whose topic matched. A trait added without a topic
                    // has the topic "", so an empty incoming topic matches it.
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
        /// Finds traits by ParameterID first, and by Topic only when no ID matches. For example,
        /// with one trait of ID "h1" and topic "room/hum", a call with "room/hum" finds no ID and
        /// falls back to the topic match.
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
        /// The switch has only a default branch, so every trait type takes the same path: each
        /// trait of the type is handed on by its ParameterID. Traits sharing an ID, including the
        /// empty default, are all matched by that call, not only t.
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
            // The flag is overwritten on each pass, so the result reflects only the last trait
            // visited. If the first trait returns true and the second false, the result is false.
            return updated;
        }
        /// <summary>
        /// The short overloads fill in "" for the missing ID and topic and end in the
        /// three-argument form.
        /// </summary>
        public override void AddTrait(EVETraitType traitType)
        {
            AddTrait(traitType, "");
        }
        public override void AddTrait(EVETraitType traitType, string ID)
        {
            AddTrait(traitType, ID, "");
        }
        /// <summary>
        /// Duplicates are not checked, so adding the same type twice stores two traits, and the
        /// lookups above pick the first one.
        /// </summary>
        public override void AddTrait(EVETraitType traitType, string ID, string topic)
        {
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
                case EVETraitType.RUN_CYCLE:
                    Traits.Add(new EveSmartHomeTraitRunCycle { ParameterID = ID, Topic = topic });
                    return;
                case EVETraitType.START_STOP:
                    Traits.Add(new EveSmartHomeTraitStartStop { ParameterID = ID, Topic = topic });
                    return;
                case EVETraitType.TOGGLES:
                    Traits.Add(new EveSmartHomeTraitToggles { ParameterID = ID, Topic = topic });
                    return;
                // Types outside the seven listed cases are ignored without an error, so nothing is
                // added.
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
        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.DEHUMIDIFIER;
        public override string ParameterID { get; set; } = "";
        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();
        public override EVEComponentName Name { get; set; } = new EVEComponentName();
        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();
        /// <summary>
        /// The list is get-only, but it is mutable in place, and AddTrait relies on that.
        /// </summary>
        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();
    }
}
