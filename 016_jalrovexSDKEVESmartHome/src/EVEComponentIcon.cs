/*
 * Models an icon component that holds no updatable values. UpdateValue by ID always reports false,
 * so both UpdateMqtt overloads and UpdateTraitByTopic return null whatever the data. The AddTrait
 * overloads that take an ID register nothing, so Traits stays empty unless callers add to the list
 * directly, and GetStates returns a new empty dictionary on each call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentIcon : EVEComponentBase
    {
        public override string UUID { get; set; } = "";
        /// <summary>
        /// Defaults to ICON.
        /// </summary>
        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.ICON;
        public override string ParameterID { get; set; } = "";
        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();
        public override EVEComponentName Name { get; set; } = new EVEComponentName();
        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();
        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();





        public override EVE.MQTT.MqttMessage UpdateMqtt(string parameterID, object data)
        {
            var b = UpdateValue(parameterID, data);
            if (b)
            {
                // Reached only if UpdateValue returns true, which the overload by ID below never
                // does.
                var ts = Traits.Where(x=>x.ParameterID==parameterID).ToList();
                if(ts.Count > 0)
                {
                    return new MQTT.MqttMessage()
                    {
                        Payload = Encoding.UTF8.GetBytes(data.ToString()),
                        QualityOfServiceLevel = MQTT.MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = ts.First().Topic,
                    };
                } else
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
            var b = UpdateValue(traitType, data);
            if (b)
            {
                // The type overload of UpdateValue also yields false here, so this lookup is not
                // reached either.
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
            foreach (var t in Traits)
            {
                if(t.Topic==topic)
                {
                    // With UpdateValue always false here, the loop ends in null even when a topic
                    // matches.
                    if(UpdateValue(t.TraitType, data))
                    {
                        var info = new UpdateTraitInfo();
                        info.ID = t.ParameterID;
                        info.TraitType = t.TraitType;
                        return info;
                    }
                }
            }
            return null;
        }

        public override bool UpdateValue(string parameterID, object data)
        {
            // Fixed at false: nothing on an icon changes through this path, whatever the ID or
            // data.
            return false;
        }

        public override bool UpdateValue(EVETraitType traitType, object data)
        {
            bool re = false;
            var ts = Traits.Where(x => x.TraitType == traitType).ToList();
            foreach (var t in ts)
            {
                // Each call returns false, so the result stays false even when traits of the type
                // exist.
                re = UpdateValue(t.ParameterID, data);

            }
            return re;
        }

        public override void AddTrait(EVETraitType traitType)
        {
            // Forwards with an empty ID to the two-argument overload, which adds nothing.
            AddTrait(traitType, "");
        }

        public override void AddTrait(EVETraitType traitType, string ID)
        {
        }

        public override void AddTrait(EVETraitType traitType, string ID, string topic)
        {
        }

        public override Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX)
        {
            Dictionary<string, object> re = new Dictionary<string, object>();

            // A fresh empty dictionary on each call, so callers may modify it without affecting
            // the icon.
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
