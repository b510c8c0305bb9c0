/*
 * Models a component of type REFRIGERATOR whose state lives in one trait list that AddTrait fills
 * and every lookup reads. AddTrait accepts MODES, ON_OFF, TEMPERATURE_CONTROL and TOGGLES, each
 * trait tied to an ID and an MQTT topic. UpdateMqtt turns a value change into a message only after
 * UpdateValue reports true, taking the topic from the first matching trait. UpdateTraitByTopic
 * runs the other way, mapping an incoming topic to a trait and naming it in the result. Lookups
 * find nothing until traits are added.
 */
using System.Linq;
using jalrovex.SDK.EVE.MQTT;
using System.Text;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Security.Policy;
using System.Dynamic;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentRefrigerator: EVEComponentBase
    {
        public override string UUID { get; set; } = "";
        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.REFRIGERATOR;
        public override string ParameterID { get; set; } = "";
        /// <summary>
        /// The list reference is fixed; its contents grow through AddTrait only, and equal IDs or
        /// topics may repeat.
        /// </summary>
        public override List<EVESmartHomeTrait> Traits { get;} = new List<EVESmartHomeTrait>();
        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();
        public override EVEComponentName Name { get; set; } = new EVEComponentName();
        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();

        /// <summary>
        /// Null comes back in two cases: UpdateValue reported false, or no trait's ParameterID
        /// equals the string. A string that UpdateValue matched only as a topic falls into the
        /// second case.
        /// </summary>
        public override MqttMessage UpdateMqtt(string parameterID, object data)
        {

            if (UpdateValue(parameterID, data)) 
            {
                var traitByParameterID = Traits.Where(x => x.ParameterID == parameterID).ToList();

                if (traitByParameterID.Count > 0)
                {
                    // The data is sent as its ToString text in UTF-8; a double such as 4.5 formats
                    // with the current culture, so it may read "4,5". Delivery is at least once
                    // and the broker does not retain it.
                    return new MqttMessage()
                    {
                        Payload = Encoding.UTF8.GetBytes(data.ToString()),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = traitByParameterID.First().Topic
                    };
                }
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Matches by type instead of ID; with two TEMPERATURE_CONTROL traits, the message goes to
        /// the topic of the one added first.
        /// </summary>
        public override MqttMessage UpdateMqtt(EVETraitType traitType, object data)
        {
            if (UpdateValue(traitType, data))
            {
                var traitByParameterID = Traits.Where(x => x.TraitType == traitType).ToList();

                if (traitByParameterID.Count > 0)
                {
                    return new MqttMessage()
                    {
                        Payload = Encoding.UTF8.GetBytes(data.ToString()),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = traitByParameterID.First().Topic
                    };
                }
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// The first trait in list order that has this topic and whose type-wide update succeeds is
        /// reported. An unknown topic, or no successful update, gives null.
        /// </summary>
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            foreach (var trait in Traits)
            {
                if (trait.Topic == topic)
                {
                    // Updating by type touches all traits of this type, even those with other
                    // topics.
                    if (UpdateValue(trait.TraitType, data))
                    {
                        object test = null;

                        switch (trait.TraitType)
                        {
                            
                        }

                        return new UpdateTraitInfo()
                        {
                            ID = trait.ParameterID,
                            TraitType = trait.TraitType,
                            Value = test
                        };
                    }
                }
            }

            return null;
        }

        public override bool UpdateValue(string parameterID, object data)
        {
            bool wasUpdated = false;

            var traitByParameterID = Traits.Where(x => x.ParameterID == parameterID).ToList();

            // Topic fallback runs only when no trait has this ID, so an ID shared with some other
            // trait's topic never reaches that trait.
            if (traitByParameterID.Count == 0)
                traitByParameterID = Traits.Where(x => x.Topic == parameterID).ToList();

            foreach(var trait in traitByParameterID)
            {
                switch(trait.TraitType)
                {
                   
                }
            }

            return wasUpdated;
        }

        /// <summary>
        /// The result is whatever the last matching trait returned, since each iteration replaces
        /// it; an empty match list leaves it false.
        /// </summary>
        public override bool UpdateValue(EVETraitType traitType, object data)
        {
            bool wasUpdated = false;

            var traitsByType = Traits.Where(x => x.TraitType == traitType).ToList();

            foreach(var trait in traitsByType)
            {
                wasUpdated = UpdateValue(trait.ParameterID, data);
            }

            return wasUpdated;
        }

        /// <summary>
        /// Delegates with empty ID and topic; several traits added this way all answer to the same
        /// empty ID.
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
        /// Trait types outside the four cases are skipped without error, so the list stays
        /// unchanged for them.
        /// </summary>
        public override void AddTrait(EVETraitType traitType, string ID, string topic)
        {
            switch (traitType)
            {
                case EVETraitType.MODES:
                    Traits.Add(new EveSmartHomeTraitModes()
                    {
                        ParameterID = ID,
                        Topic = topic
                    });

                    break;
                case EVETraitType.ON_OFF:
                    Traits.Add(new EveSmartHomeTraitOnOff()
                    {
                        ParameterID = ID,
                        Topic = topic
                    });

                    break;
                case EVETraitType.TEMPERATURE_CONTROL:
                    Traits.Add(new EveSmartHomeTraitTemperatureControl()
                    {
                        ParameterID = ID,
                        Topic = topic
                    });

                    break;
                case EVETraitType.TOGGLES:
                    Traits.Add(new EveSmartHomeTraitToggles()
                    {
                        ParameterID = ID,
                        Topic = topic
                    });

                    break;
            }
        }

        /// <summary>
        /// A fresh dictionary is made on each call, so the caller owns the returned object.
        /// </summary>
        public override Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX)
        {
            Dictionary<string, object> states = new Dictionary<string, object>();

            foreach (var trait in Traits)
            {
                switch (trait.TraitType)
                {
                   
                }
            }

            return states;
        }

        /// <summary>
        /// states must not be null: a foreach over a null dictionary throws NullReferenceException.
        /// </summary>
        public override void SetStates(Dictionary<string, object> states)
        {
            foreach (var state in states)
            {
                switch (state.Key)
                {
                }
            }
        }
    }
}
