/*
 * Models an air purifier component that holds MQTT-linked traits registered through AddTrait and
 * routes updates through UpdateValue. Traits are looked up by parameter ID with a fallback to
 * topic, or by trait type. UpdateMqtt and UpdateTraitByTopic build an outgoing message or an
 * UpdateTraitInfo only once UpdateValue reports success, taking the first matching trait's topic
 * or ID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentAirPurifier : EVEComponentBase
    {
        public override string UUID { get; set; } = "";
        /// <summary>
        /// Defaults to AIRPURIFIER, so a new instance identifies its kind without further setup.
        /// </summary>
        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.AIRPURIFIER;
        public override string ParameterID { get; set; } = "";
        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();
        public override EVEComponentName Name { get; set; } = new EVEComponentName();
        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();
        /// <summary>
        /// Filled through AddTrait or by callers adding to the list; lookups scan it in insertion
        /// order.
        /// </summary>
        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();


        public override EVE.MQTT.MqttMessage UpdateMqtt(string parameterID, object data)
        {
            // No message is produced unless the update reports success.
            var b = UpdateValue(parameterID, data);
            if (b)
            {
                // The topic comes from a trait matched by ParameterID only, even though
                // UpdateValue can also match by topic; with no such trait, the result is null.
                var ts = Traits.Where(x => x.ParameterID == parameterID).ToList();
                if (ts.Count > 0)
                {
                    // Sends the data's text as UTF-8 at QoS at-least-once, not retained, on the
                    // first matching trait's topic.
                    return new MQTT.MqttMessage()
                    {
                        Payload = Encoding.UTF8.GetBytes(data.ToString()),
                        QualityOfServiceLevel = MQTT.MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = ts.First().Topic,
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

        public override EVE.MQTT.MqttMessage UpdateMqtt(EVETraitType traitType, object data)
        {
            // Same as above but keyed by trait type, using the first trait of that type for the
            // topic.
            var b = UpdateValue(traitType, data);
            if (b)
            {
                var ts = Traits.Where(x => x.TraitType == traitType).ToList();
                if (ts.Count > 0)
                {
                    return new MQTT.MqttMessage()
                    {
                        Payload = Encoding.UTF8.GetBytes(data.ToString()),
                        QualityOfServiceLevel = MQTT.MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = ts.First().Topic,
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

        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            // Returns on the first trait whose topic matches and whose type-wide update succeeds;
            // otherwise it returns null.
            foreach (var t in Traits)
            {
                if (t.Topic == topic)
                {
                    if (UpdateValue(t.TraitType, data))
                    {
                        var info = new UpdateTraitInfo();
                        info.ID = t.ParameterID;
                        info.TraitType = t.TraitType;
                        // Only the ID and trait type are reported; Value is left null.
                        object value = null;
                        info.Value = value;
                        return info;
                    }
                }
            }
            return null;
        }

        public override bool UpdateValue(string parameterID, object data)
        {
            bool re = false;

            // ID matches take priority, and topics are tried only when no trait has this ID.
            var ts = Traits.Where(x => x.ParameterID == parameterID).ToList();
            if (ts.Count == 0)
            {
                ts = Traits.Where(x => x.Topic == parameterID).ToList();
            }
            foreach (var t in ts)
            {
            }
            return re;
        }

        public override bool UpdateValue(EVETraitType traitType, object data)
        {
            bool re = false;
            // The result is overwritten for each trait, so it is that of the last trait of the
            // type, and false when none exists.
            var ts = Traits.Where(x => x.TraitType == traitType).ToList();
            foreach (var t in ts)
            {
                re = UpdateValue(t.ParameterID, data);

            }
            return re;
        }

        public override void AddTrait(EVETraitType traitType)
        {
            // Registers the trait with an empty ID and an empty topic.
            AddTrait(traitType, "");
        }

        public override void AddTrait(EVETraitType traitType, string ID)
        {
            AddTrait(traitType, ID, "");
        }

        public override void AddTrait(EVETraitType traitType, string ID, string topic)
        {
            // Supports FAN_SPEED, MODES, ON_OFF and TOGGLES; any other type, such as
            // TEMPERATURE_SETTING, adds nothing. No duplicate check is made, so repeated calls
            // append repeated traits.
            switch (traitType)
            {
                case EVETraitType.FAN_SPEED:
                    Traits.Add(new EveSmartHomeTraitFanSpeed() { ParameterID = ID, Topic = topic });
                    break;
                case EVETraitType.MODES:
                    Traits.Add(new EveSmartHomeTraitModes() { ParameterID = ID, Topic = topic });
                    break;
                case EVETraitType.ON_OFF:
                    Traits.Add(new EveSmartHomeTraitOnOff() { ParameterID = ID, Topic = topic });
                    break;
                case EVETraitType.TOGGLES:
                    Traits.Add(new EveSmartHomeTraitToggles() { ParameterID = ID, Topic = topic });
                    break;
            }
        }

        public override Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX)
        {
            Dictionary<string, object> re = new Dictionary<string, object>();
            foreach (var t in Traits)
            {
            }

            return re;
        }

        public override void SetStates(Dictionary<string, object> states)
        {
            foreach (var s in states)
            {

            }
        }
    }
}
