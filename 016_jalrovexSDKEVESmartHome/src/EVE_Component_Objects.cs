/*
 * Models four smart-home devices (air freshener, boiler, coffee maker, kettle) as components that
 * each hold a list of traits, where a trait is addressed either by its ParameterID or by its MQTT
 * topic. The AddTrait overloads chain down to the three-argument form, which creates a trait
 * object only for the trait types that class accepts. Incoming values go through UpdateValue: the
 * trait-type overload collects matching traits and passes each one's ParameterID to the string
 * overload. UpdateMqtt runs that update first and, when it reports true, wraps the data as an MQTT
 * message for a matching trait's topic, while UpdateTraitByTopic answers with an UpdateTraitInfo
 * naming the trait that changed. The method bodies are identical in all four classes; they differ
 * only in the default ComponentType and in which trait types AddTrait accepts.
 */
using jalrovex.SDK.EVE.MQTT;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.EVE.SmartHome
{
	/// <summary>
	/// Air freshener component; AddTrait accepts MODES, ON_OFF and TOGGLES.
	/// </summary>
	public class EVEComponentAirFreshener : EVEComponentBase
    {
        /// <summary>
        /// The string properties start empty and the list and name properties start as new objects,
        /// so a freshly constructed component never returns null from these getters.
        /// </summary>
        public override string UUID { get; set; } = "";
        /// <summary>
        /// Defaults to AIRFRESHENER, but the property has a setter, so a caller can overwrite the
        /// type after construction.
        /// </summary>
        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.AIRFRESHENER;
        public override string ParameterID { get; set; } = "";
        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();
        public override EVEComponentName Name { get; set; } = new EVEComponentName();
        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();
        /// <summary>
        /// Traits has no setter, so the list instance stays fixed for the component's lifetime. Its
        /// contents still change through AddTrait, and anyone holding the list can edit it
        /// directly.
        /// </summary>
        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();

        /// <summary>
        /// Nothing is published unless UpdateValue reports true. The payload is data.ToString()
        /// encoded as UTF-8, sent at QoS AtLeastOnce and not retained, so data must be non-null at
        /// that point or ToString throws.
        /// </summary>
        public override MqttMessage UpdateMqtt(string parameterID, object data)
        {
            if (UpdateValue(parameterID, data)) // Update the value and check if we need to publish to mqtt - Happens if we have children of exact the same type
            {
                // UpdateValue can also match the argument against trait topics, but this lookup
                // checks ParameterID only. An update that matched through a topic therefore ends
                // here with an empty list and returns null.
                var childTraits = Traits.Where(x => x.ParameterID == parameterID).ToList();
                if (childTraits.Count > 0)
                {
                    // With several traits sharing the ID, the earliest added wins the topic.
                    // Example: traits ("power","home/a") then ("power","home/b") send to "home/a".
                    return new MqttMessage()
                    {
                        Payload = System.Text.Encoding.UTF8.GetBytes(data.ToString()),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = childTraits.First().Topic
                    };
                }
                else
                {
                    // Null means there is nothing to publish, and callers must check for it before
                    // handing the message to a client.
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Works like the ID overload but is keyed by trait type. Every trait of that type is
        /// updated, yet the message goes only to the topic of the first such trait in insertion
        /// order, even when the others have different topics.
        /// </summary>
        public override MqttMessage UpdateMqtt(EVETraitType traitType, object data)
        {
            if (UpdateValue(traitType, data)) // Update the value and check if we need to publish to mqtt - Happens if we have children of exact the same type
            {
                var childTraits = Traits.Where(x => x.TraitType == traitType).ToList();
                if (childTraits.Count > 0)
                {
                    return new MqttMessage()
                    {
                        Payload = System.Text.Encoding.UTF8.GetBytes(data.ToString()),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = childTraits.First().Topic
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

        /// <summary>
        /// Scans traits in insertion order and returns at the first trait whose Topic equals topic
        /// and whose update reports true. It returns null when no trait has this topic or when none
        /// of the matching updates reports true.
        /// </summary>
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            foreach (EVESmartHomeTrait trait in Traits)
            {
                if (trait.Topic == topic)
                {
                    // The update runs by trait type rather than for this trait alone, so every
                    // trait sharing this trait's type receives data, including traits on other
                    // topics.
                    if (UpdateValue(trait.TraitType, data))
                    {
                        object traitValue = null;
                        switch (trait.TraitType)
                        {
                            default:
                                break;
                        }
                        // The reported ID is the matched trait's ParameterID, which lets a caller
                        // map an incoming topic back to its parameter.
                        return new UpdateTraitInfo()
                        {
                            ID = trait.ParameterID,
                            TraitType = trait.TraitType,
                            Value = traitValue
                        };
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves targets in two steps: first by ParameterID, and only if nothing matches, by
        /// treating the argument as a topic. Example: with a single trait ("temp","home/t"), both
        /// "temp" and "home/t" select it, but if "x" is one trait's ID and another trait's topic,
        /// only the ID match is used.
        /// </summary>
        public override bool UpdateValue(string parameterID, object data)
        {
            bool result = false;

            var childTraits = Traits.Where(x => x.ParameterID == parameterID).ToList();

            if (childTraits.Count == 0) // Not updated yet - seems this is a topic instead
            {
                childTraits = Traits.Where(x => x.Topic == parameterID).ToList();
            }

            // Dispatches on each selected trait's type; a type with no case falls to default and
            // leaves result as it was.
            foreach (EVESmartHomeTrait childTrait in childTraits)
            {
                switch (childTrait.TraitType)
                {
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Each trait of the given type hands its ParameterID to the string overload, and result is
        /// overwritten on every pass, so only the last trait's outcome counts; with no trait of
        /// this type the answer is false. Because the string overload matches IDs across all types,
        /// a trait of another type that shares an ID is processed too.
        /// </summary>
        public override bool UpdateValue(EVETraitType traitType, object data)
        {
            var result = false;
            var childTraits = Traits.Where(x => x.TraitType == traitType).ToList();

            foreach (var childTrait in childTraits)
            {
                result = UpdateValue(childTrait.ParameterID, data);
            }
            return result;
        }

        /// <summary>
        /// Both short overloads fill the missing ID and topic with empty strings and forward to the
        /// three-argument form, which actually creates the trait.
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
        /// Creates a fresh trait object without checking for existing ones, so two calls with the
        /// same type and ID give two entries. A trait type without a case here is ignored and
        /// nothing is added.
        /// </summary>
        public override void AddTrait(EVETraitType traitType, string ID, string topic)
        {
            switch (traitType)
            {
                case EVETraitType.MODES:
                    Traits.Add(new EveSmartHomeTraitModes
                    {
                        ParameterID = ID,
                        Topic = topic
                    });
                    break;

                case EVETraitType.ON_OFF:
                    Traits.Add(new EveSmartHomeTraitOnOff
                    {
                        ParameterID = ID,
                        Topic = topic
                    });
                    break;

                case EVETraitType.TOGGLES:
                    Traits.Add(new EveSmartHomeTraitToggles
                    {
                        ParameterID = ID,
                        Topic = topic
                    });
                    break;
            }
        }

        /// <summary>
        /// A new dictionary is built on every call, so a caller can change the result without
        /// touching the component's traits.
        /// </summary>
        public override Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX)
        {
            var result = new Dictionary<string, object>();

            foreach (EVESmartHomeTrait childTrait in Traits)
            {
                switch (childTrait.TraitType)
                {
                    default:
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Walks the supplied pairs once in the dictionary's enumeration order. Keys that match no
        /// case are ignored, and a null dictionary throws as soon as it is enumerated.
        /// </summary>
        public override void SetStates(Dictionary<string, object> states)
        {
            foreach (var state in states)
            {
                switch (state.Key)
                {
                    default:
                        {
                            break;
                        }
                }
            }
        }        
    }

    /// <summary>
    /// Boiler component; it accepts the same three trait types as the air freshener: MODES, ON_OFF
    /// and TOGGLES.
    /// </summary>
    public class EVEComponentBoiler : EVEComponentBase
    {
        public override string UUID { get; set; } = "";
        /// <summary>
        /// Defaults to BOILER and can be reassigned through the setter like the other component
        /// types.
        /// </summary>
        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.BOILER;
        public override string ParameterID { get; set; } = "";
        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();
        public override EVEComponentName Name { get; set; } = new EVEComponentName();
        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();
        /// <summary>
        /// The getter-only list is the single store that every lookup in this class filters, so
        /// traits must be registered through AddTrait before any update can find them.
        /// </summary>
        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();

        /// <summary>
        /// Publishing depends entirely on UpdateValue returning true. The topic comes from the
        /// first trait whose ParameterID equals parameterID, and the payload is data.ToString() as
        /// UTF-8 bytes.
        /// </summary>
        public override MqttMessage UpdateMqtt(string parameterID, object data)
        {
            if (UpdateValue(parameterID, data)) // Update the value and check if we need to publish to mqtt - Happens if we have children of exact the same type
            {
                // The re-query matches by ID only, so a call that UpdateValue resolved through its
                // topic fallback yields null here.
                var childTraits = Traits.Where(x => x.ParameterID == parameterID).ToList();
                if (childTraits.Count > 0)
                {
                    return new MqttMessage()
                    {
                        Payload = System.Text.Encoding.UTF8.GetBytes(data.ToString()),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = childTraits.First().Topic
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

        /// <summary>
        /// Updates all boiler traits of traitType and, on success, targets the topic of the first
        /// one in the order AddTrait stored them.
        /// </summary>
        public override MqttMessage UpdateMqtt(EVETraitType traitType, object data)
        {
            if (UpdateValue(traitType, data)) // Update the value and check if we need to publish to mqtt - Happens if we have children of exact the same type
            {
                var childTraits = Traits.Where(x => x.TraitType == traitType).ToList();
                if (childTraits.Count > 0)
                {
                    return new MqttMessage()
                    {
                        Payload = System.Text.Encoding.UTF8.GetBytes(data.ToString()),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = childTraits.First().Topic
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

        /// <summary>
        /// Returns on the first topic match whose type-wide update succeeds; later traits with the
        /// same topic are not examined.
        /// </summary>
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            foreach (EVESmartHomeTrait trait in Traits)
            {
                if (trait.Topic == topic)
                {
                    // Passing the trait type rather than this trait means sibling traits of the
                    // same type are updated together.
                    if (UpdateValue(trait.TraitType, data))
                    {
                        object traitValue = null;
                        switch (trait.TraitType)
                        {
                            default:
                                break;
                        }
                        return new UpdateTraitInfo()
                        {
                            ID = trait.ParameterID,
                            TraitType = trait.TraitType,
                            Value = traitValue
                        };
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Falls back to matching topics only when no ParameterID matches, so an argument that is
        /// both an ID and some other trait's topic is treated as an ID.
        /// </summary>
        public override bool UpdateValue(string parameterID, object data)
        {
            bool result = false;

            var childTraits = Traits.Where(x => x.ParameterID == parameterID).ToList();

            if (childTraits.Count == 0) // Not updated yet - seems this is a topic instead
            {
                // Example: with ("mode","boiler/mode") registered, the string "boiler/mode" finds
                // no ID and then selects that trait through its topic.
                childTraits = Traits.Where(x => x.Topic == parameterID).ToList();
            }

            foreach (EVESmartHomeTrait childTrait in childTraits)
            {
                switch (childTrait.TraitType)
                {
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// The loop keeps only the final call's result; with traits "a" then "b" of this type, the
        /// outcome for "b" is returned.
        /// </summary>
        public override bool UpdateValue(EVETraitType traitType, object data)
        {
            var result = false;
            var childTraits = Traits.Where(x => x.TraitType == traitType).ToList();

            foreach (var childTrait in childTraits)
            {
                result = UpdateValue(childTrait.ParameterID, data);
            }
            return result;
        }

        public override void AddTrait(EVETraitType traitType)
        {
            AddTrait(traitType, "");
        }

        public override void AddTrait(EVETraitType traitType, string ID)
        {
            AddTrait(traitType, ID, "");
        }

        /// <summary>
        /// Unlisted types such as COOK or TEMPERATURE_CONTROL fall through the switch, leaving the
        /// trait list unchanged.
        /// </summary>
        public override void AddTrait(EVETraitType traitType, string ID, string topic)
        {
            switch (traitType)
            {
                case EVETraitType.MODES:
                    Traits.Add(new EveSmartHomeTraitModes
                    {
                        ParameterID = ID,
                        Topic = topic
                    });
                    break;

                case EVETraitType.ON_OFF:
                    Traits.Add(new EveSmartHomeTraitOnOff
                    {
                        ParameterID = ID,
                        Topic = topic
                    });
                    break;

                case EVETraitType.TOGGLES:
                    Traits.Add(new EveSmartHomeTraitToggles
                    {
                        ParameterID = ID,
                        Topic = topic
                    });
                    break;
            }
        }

        /// <summary>
        /// Each call yields its own dictionary, so separate calls never share state through the
        /// return value.
        /// </summary>
        public override Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX)
        {
            var result = new Dictionary<string, object>();

            foreach (EVESmartHomeTrait childTrait in Traits)
            {
                switch (childTrait.TraitType)
                {
                    default:
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Each key is switched on in turn, and a key with no case falls to default and is skipped.
        /// </summary>
        public override void SetStates(Dictionary<string, object> states)
        {
            foreach (var state in states)
            {
                switch (state.Key)
                {
                    default:
                        {
                            break;
                        }
                }
            }
        }
    }

    /// <summary>
    /// Coffee maker component; it accepts the widest set of trait types here: COOK, MODES, ON_OFF,
    /// TEMPERATURE_CONTROL and TOGGLES.
    /// </summary>
    public class EVEComponentCoffeeMaker : EVEComponentBase
    {
        public override string UUID { get; set; } = "";
        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.COFFEE_MAKER;
        public override string ParameterID { get; set; } = "";
        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();
        public override EVEComponentName Name { get; set; } = new EVEComponentName();
        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();
        /// <summary>
        /// As in the other components, Traits holds both the ID and the topic of every trait, and
        /// both update paths search this one list.
        /// </summary>
        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();

        /// <summary>
        /// Same contract as the other components: null when UpdateValue reports false or when no
        /// trait carries this exact ParameterID, otherwise a non-retained AtLeastOnce message to
        /// the first matching trait's topic.
        /// </summary>
        public override MqttMessage UpdateMqtt(string parameterID, object data)
        {
            if (UpdateValue(parameterID, data)) // Update the value and check if we need to publish to mqtt - Happens if we have children of exact the same type
            {
                var childTraits = Traits.Where(x => x.ParameterID == parameterID).ToList();
                if (childTraits.Count > 0)
                {
                    return new MqttMessage()
                    {
                        Payload = System.Text.Encoding.UTF8.GetBytes(data.ToString()),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = childTraits.First().Topic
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

        /// <summary>
        /// The message topic is taken from the first trait of this type, so a coffee maker with two
        /// TEMPERATURE_CONTROL traits publishes only under the earlier one's topic.
        /// </summary>
        public override MqttMessage UpdateMqtt(EVETraitType traitType, object data)
        {
            if (UpdateValue(traitType, data)) // Update the value and check if we need to publish to mqtt - Happens if we have children of exact the same type
            {
                var childTraits = Traits.Where(x => x.TraitType == traitType).ToList();
                if (childTraits.Count > 0)
                {
                    return new MqttMessage()
                    {
                        Payload = System.Text.Encoding.UTF8.GetBytes(data.ToString()),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = childTraits.First().Topic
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

        /// <summary>
        /// Only topic equality selects a trait here; ParameterID plays no part in the match, and it
        /// is only copied into the returned UpdateTraitInfo.
        /// </summary>
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            foreach (EVESmartHomeTrait trait in Traits)
            {
                if (trait.Topic == topic)
                {
                    // The success test runs per matching trait. A first match that fails lets the
                    // loop continue to a later trait with the same topic.
                    if (UpdateValue(trait.TraitType, data))
                    {
                        object traitValue = null;
                        switch (trait.TraitType)
                        {
                            default:
                                break;
                        }
                        return new UpdateTraitInfo()
                        {
                            ID = trait.ParameterID,
                            TraitType = trait.TraitType,
                            Value = traitValue
                        };
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// ID matches and topic matches are never mixed: the topic list is built only when the ID
        /// list is empty.
        /// </summary>
        public override bool UpdateValue(string parameterID, object data)
        {
            bool result = false;

            var childTraits = Traits.Where(x => x.ParameterID == parameterID).ToList();

            if (childTraits.Count == 0) // Not updated yet - seems this is a topic instead
            {
                childTraits = Traits.Where(x => x.Topic == parameterID).ToList();
            }

            foreach (EVESmartHomeTrait childTrait in childTraits)
            {
                switch (childTrait.TraitType)
                {
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// An empty set of traits for this type skips the loop and returns false.
        /// </summary>
        public override bool UpdateValue(EVETraitType traitType, object data)
        {
            var result = false;
            var childTraits = Traits.Where(x => x.TraitType == traitType).ToList();

            foreach (var childTrait in childTraits)
            {
                result = UpdateValue(childTrait.ParameterID, data);
            }
            return result;
        }

        public override void AddTrait(EVETraitType traitType)
        {
            AddTrait(traitType, "");
        }

        public override void AddTrait(EVETraitType traitType, string ID)
        {
            AddTrait(traitType, ID, "");
        }

        /// <summary>
        /// The case order has no effect on the result; each accepted type appends exactly one new
        /// trait at the end of Traits.
        /// </summary>
        public override void AddTrait(EVETraitType traitType, string ID, string topic)
        {
            switch (traitType)
            {
                case EVETraitType.COOK:
                    Traits.Add(new EveSmartHomeTraitCook
                    {
                        ParameterID = ID,
                        Topic = topic
                    });
                    break;

                case EVETraitType.MODES:
                    Traits.Add(new EveSmartHomeTraitModes
                    {
                        ParameterID = ID,
                        Topic = topic
                    });
                    break;

                case EVETraitType.ON_OFF:
                    Traits.Add(new EveSmartHomeTraitOnOff
                    {
                        ParameterID = ID,
                        Topic = topic
                    });
                    break;

                case EVETraitType.TEMPERATURE_CONTROL:
                    Traits.Add(new EveSmartHomeTraitTemperatureControl
                    {
                        ParameterID = ID,
                        Topic = topic
                    });
                    break;

                case EVETraitType.TOGGLES:
                    Traits.Add(new EveSmartHomeTraitToggles
                    {
                        ParameterID = ID,
                        Topic = topic
                    });
                    break;
            }
        }

        /// <summary>
        /// Traits are visited in insertion order, which is also the order in which entries would be
        /// added to the result.
        /// </summary>
        public override Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX)
        {
            var result = new Dictionary<string, object>();

            foreach (EVESmartHomeTrait childTrait in Traits)
            {
                switch (childTrait.TraitType)
                {
                    default:
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Entries whose key matches no case are skipped without error.
        /// </summary>
        public override void SetStates(Dictionary<string, object> states)
        {
            foreach (var state in states)
            {
                switch (state.Key)
                {
                    default:
                        {
                            break;
                        }
                }
            }
        }        
    }

    /// <summary>
    /// Kettle component; it accepts MODES, ON_OFF, TEMPERATURE_CONTROL and TOGGLES, the coffee
    /// maker's set without COOK.
    /// </summary>
    public class EVEComponentKettle : EVEComponentBase
    {
        public override string UUID { get; set; } = "";
        /// <summary>
        /// Defaults to KETTLE, and the setter lets a caller change it.
        /// </summary>
        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.KETTLE;
        public override string ParameterID { get; set; } = "";
        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();
        public override EVEComponentName Name { get; set; } = new EVEComponentName();
        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();
        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();

        /// <summary>
        /// A publish requires both a true update and at least one trait whose ParameterID equals
        /// parameterID. Either failing gives null, and data.ToString() is evaluated only after both
        /// checks pass.
        /// </summary>
        public override MqttMessage UpdateMqtt(string parameterID, object data)
        {
            if (UpdateValue(parameterID, data)) // Update the value and check if we need to publish to mqtt - Happens if we have children of exact the same type
            {
                var childTraits = Traits.Where(x => x.ParameterID == parameterID).ToList();
                if (childTraits.Count > 0)
                {
                    return new MqttMessage()
                    {
                        Payload = System.Text.Encoding.UTF8.GetBytes(data.ToString()),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = childTraits.First().Topic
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

        /// <summary>
        /// Every kettle trait of traitType is updated, and on success the message carries the first
        /// such trait's topic with the raw string form of data.
        /// </summary>
        public override MqttMessage UpdateMqtt(EVETraitType traitType, object data)
        {
            if (UpdateValue(traitType, data)) // Update the value and check if we need to publish to mqtt - Happens if we have children of exact the same type
            {
                var childTraits = Traits.Where(x => x.TraitType == traitType).ToList();
                if (childTraits.Count > 0)
                {
                    return new MqttMessage()
                    {
                        Payload = System.Text.Encoding.UTF8.GetBytes(data.ToString()),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                        Retain = false,
                        Topic = childTraits.First().Topic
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

        /// <summary>
        /// Returns as soon as a trait on this topic reports a successful type-wide update, and null
        /// if the whole list is scanned without one.
        /// </summary>
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data)
        {
            foreach (EVESmartHomeTrait trait in Traits)
            {
                if (trait.Topic == topic)
                {
                    // This updates every trait of the matched trait's type, not only those
                    // subscribed to this topic.
                    if (UpdateValue(trait.TraitType, data))
                    {
                        object traitValue = null;
                        switch (trait.TraitType)
                        {
                            default:
                                break;
                        }
                        return new UpdateTraitInfo()
                        {
                            ID = trait.ParameterID,
                            TraitType = trait.TraitType,
                            Value = traitValue
                        };
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The ParameterID search runs first. Only an empty result triggers the topic search, so a
        /// topic is usable as a key only when no trait claims that string as its ID.
        /// </summary>
        public override bool UpdateValue(string parameterID, object data)
        {
            bool result = false;

            var childTraits = Traits.Where(x => x.ParameterID == parameterID).ToList();

            if (childTraits.Count == 0) // Not updated yet - seems this is a topic instead
            {
                childTraits = Traits.Where(x => x.Topic == parameterID).ToList();
            }

            foreach (EVESmartHomeTrait childTrait in childTraits)
            {
                switch (childTrait.TraitType)
                {
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// The result reflects the last trait processed; earlier outcomes in the loop are
        /// discarded.
        /// </summary>
        public override bool UpdateValue(EVETraitType traitType, object data)
        {
            var result = false;
            var childTraits = Traits.Where(x => x.TraitType == traitType).ToList();

            foreach (var childTrait in childTraits)
            {
                result = UpdateValue(childTrait.ParameterID, data);
            }
            return result;
        }

        public override void AddTrait(EVETraitType traitType)
        {
            AddTrait(traitType, "");
        }

        public override void AddTrait(EVETraitType traitType, string ID)
        {
            AddTrait(traitType, ID, "");
        }

        /// <summary>
        /// A COOK request falls through this switch and adds nothing, since the kettle has no case
        /// for it.
        /// </summary>
        public override void AddTrait(EVETraitType traitType, string ID, string topic)
        {
            switch (traitType)
            {
                case EVETraitType.MODES:
                    Traits.Add(new EveSmartHomeTraitModes
                    {
                        ParameterID = ID,
                        Topic = topic
                    });
                    break;

                case EVETraitType.ON_OFF:
                    Traits.Add(new EveSmartHomeTraitOnOff
                    {
                        ParameterID = ID,
                        Topic = topic
                    });
                    break;

                case EVETraitType.TEMPERATURE_CONTROL:
                    Traits.Add(new EveSmartHomeTraitTemperatureControl
                    {
                        ParameterID = ID,
                        Topic = topic
                    });
                    break;

                case EVETraitType.TOGGLES:
                    Traits.Add(new EveSmartHomeTraitToggles
                    {
                        ParameterID = ID,
                        Topic = topic
                    });
                    break;
            }
        }

        /// <summary>
        /// A fresh dictionary is returned on every call, independent of the Traits list.
        /// </summary>
        public override Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX)
        {
            var result = new Dictionary<string, object>();

            foreach (EVESmartHomeTrait childTrait in Traits)
            {
                switch (childTrait.TraitType)
                {
                    default:
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// States are visited once each, and keys with no case fall to default and are ignored.
        /// </summary>
        public override void SetStates(Dictionary<string, object> states)
        {
            foreach (var state in states)
            {
                switch (state.Key)
                {
                    default:
                        {
                            break;
                        }
                }
            }
        }
    }
}
