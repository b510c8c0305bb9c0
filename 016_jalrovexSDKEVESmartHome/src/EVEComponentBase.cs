/*
 * Shared base for smart home components: it holds the serialized identity, name, traits, children,
 * plugin list and 2FA settings, and it builds the right concrete component from JSON. FromJSON
 * reads componentType to choose a subclass, fills the common fields, and adds traits through that
 * subclass's own AddTrait. It then recurses into children. The other helpers work on this data:
 * matching a name, testing whether a topic belongs to the component, reassigning trait IDs and
 * topics, and building a status request message. Device-specific behaviour is left abstract for
 * each subclass, including storing values, building MQTT updates and exporting or importing
 * states.
 */
using jalrovex.SDK.EVE.MQTT;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace jalrovex.SDK.EVE.SmartHome
{
    /// <summary>
    /// Generic EVE Smart Home Component
    /// </summary>
    public abstract class EVEComponentBase : EVEComponent
    {
        /// <summary>
        /// These JSON names are the top-level keys FromJSON looks for, so ToJSON output carries the
        /// fields FromJSON restores.
        /// </summary>
        [JsonProperty(PropertyName = "UUID")]
        public abstract string UUID { get; set; }
        [JsonProperty(PropertyName = "name")]
        public abstract EVEComponentName Name { get; set; }
        [JsonProperty(PropertyName = "componentType")]
        public abstract EVEComponentType ComponentType { get; set; }
        [JsonProperty(PropertyName = "parameterID")]
        public abstract string ParameterID { get; set; }
        [JsonProperty(PropertyName = "smartHomePlugins")]
        public abstract List<EVESmartHomePluginType> SmartHomePlugins { get; set; }
        [JsonProperty(PropertyName = "children")]
        public abstract List<EVEComponent> Children { get; set; }
        /// <summary>
        /// Every subclass exposes this as get-only, so FromJSON and UpdateTraitID change the list's
        /// contents rather than replacing the list.
        /// </summary>
        [JsonProperty(PropertyName = "traits")]
        public abstract List<EVESmartHomeTrait> Traits {get;}
        /// <summary>
        /// Prefix of the topic built by UpdateStates; it is empty by default.
        /// </summary>
        [JsonProperty(PropertyName = "updateStateTopic")]
        public string UpdateStateTopic { get; set; } = "";

        /// <summary>
        /// Se il componente utilizza il pin 2FA, per esempio un servono SL400
        /// </summary>
        [JsonProperty(PropertyName = "ackNeeded2FA")]
        public bool ACKNeeded { get; set; }

        /// <summary>
        /// Se ACKNeeded è uguale a true, questo è il pin da inserire
        /// </summary>
        [JsonProperty(PropertyName = "pin2FA")]
        public string Pin { get; set; } = "";

        /// <summary>
        /// The constructor is protected, so instances come from subclasses, which FromJSON creates
        /// from the componentType value.
        /// </summary>
        protected EVEComponentBase(){}

        #region Background

        /// <summary>
        /// Returns null for a null or empty string, or when the object has no componentType key;
        /// invalid JSON makes JObject.Parse throw. An unrecognised type yields EVEComponentUnknown,
        /// so any object with componentType produces a component. Optional keys that are missing
        /// leave the subclass defaults in place.
        /// </summary>
        public static EVEComponent FromJSON(string json)
        {
            EVEComponent result = null;
            if(!string.IsNullOrEmpty(json))
            {
                JObject jsonObj = JObject.Parse(json);
                if(jsonObj != null && jsonObj.ContainsKey("componentType"))
                {
                    // ToEVEComponentType gives a nullable value, and a null result falls to the
                    // default branch.
                    EVEComponentType? type = jsonObj["componentType"].ToString().ToEVEComponentType();
                    switch(type)
                    {
                        case EVEComponentType.LIGHT:
                            result = new EVEComponentLight();
                            break;
                        case EVEComponentType.SWITCH:
                            result = new EVEComponentSwitch();
                            break;
                        case EVEComponentType.OUTLET:
                            result = new EVEComponentOutlet();
                            break;
                        case EVEComponentType.SCENE:
                            result = new EVEComponentScene();
                            break;
                        case EVEComponentType.ICON:
                            result = new EVEComponentIcon();
                            break;
                        case EVEComponentType.THERMOSTAT:
                            result = new EVEComponentThermostat();
                            break;
                        case EVEComponentType.LOCK:
                            result = new EVEComponentLock();
                            break;
                        case EVEComponentType.AWNING:
                            result = new EVEComponentAwning();
                            break;
                        case EVEComponentType.BLINDS:
                            result = new EVEComponentBlinds();
                            break;
                        case EVEComponentType.CURTAIN:
                            result = new EVEComponentCurtain();
                            break;
                        case EVEComponentType.DOOR:
                            result = new EVEComponentDoor();
                            break;
                        case EVEComponentType.GARAGE:
                            result = new EVEComponentGarage();
                            break;
                        case EVEComponentType.GATE:
                            result = new EVEComponentGate();
                            break;
                        case EVEComponentType.PERGOLA:
                            result = new EVEComponentPergola();
                            break;
                        case EVEComponentType.SHUTTER:
                            result = new EVEComponentShutter();
                            break;
                        case EVEComponentType.VALVE:
                            result = new EVEComponentValve();
                            break;
                        case EVEComponentType.SPRINKLER:
                            result = new EVEComponentSprinkler();
                            break;
                        case EVEComponentType.AC_UNIT:
                            result = new EVEComponentAirConditioningUnit();
                            break;
                        case EVEComponentType.HEATER:
                            result = new EVEComponentHeater();
                            break;
                        case EVEComponentType.AIRPURIFIER:
                            result = new EVEComponentAirPurifier();
                            break;
                        case EVEComponentType.DEHUMIDIFIER:
                            result = new EVEComponentDehumidifier();
                            break;
                        case EVEComponentType.FAN:
                            result = new EVEComponentFan();
                            break;
                        case EVEComponentType.HUMIDIFIER:
                            result = new EVEComponentHumidifier();
                            break;
                        case EVEComponentType.HOOD:
                            result = new EVEComponentHood();
                            break;
                        case EVEComponentType.AIRFRESHENER:
                            result = new EVEComponentAirFreshener();
                            break;
                        case EVEComponentType.BOILER:
                            result = new EVEComponentBoiler();
                            break;
                        case EVEComponentType.COFFEE_MAKER:
                            result = new EVEComponentCoffeeMaker();
                            break;
                        case EVEComponentType.KETTLE:
                            result = new EVEComponentKettle();
                            break;
                        case EVEComponentType.RADIATOR:
                            result = new EVEComponentRadiator();
                            break;
                        case EVEComponentType.REFRIGERATOR:
                            result = new EVEComponentRefrigerator();
                            break;
                        case EVEComponentType.SHOWER:
                            result = new EVEComponentShower();
                            break;
                        case EVEComponentType.WATERHEATER:
                            result = new EVEComponentWaterHeater();
                            break;
                        case EVEComponentType.WINDOW:
                            result= new EVEComponentWindow();
                            break;
                        default:
                            result = new EVEComponentUnknown();
                            break;
                    }
                    // Every switch branch assigns result, so this block always runs once
                    // componentType is present.
                    if(result != null)
                    {
                        if(jsonObj.ContainsKey("UUID"))
                            result.UUID = jsonObj["UUID"].ToString();
                        if(jsonObj.ContainsKey("name"))
                            result.Name = EVEComponentName.FromJSON(jsonObj["name"].ToString());
                        // A trait entry is applied only if it has all four keys parameterName,
                        // parameterID, traitType and topic; other entries are skipped.
                        if(jsonObj.ContainsKey("traits"))
                            if(jsonObj["traits"] is JArray traits)
                                foreach(JToken trait in traits)
                                {
                                    JObject traitObj = (JObject)trait;
                                    if(traitObj.ContainsKey("parameterName") && traitObj.ContainsKey("parameterID") && traitObj.ContainsKey("traitType") && traitObj.ContainsKey("topic"))
                                    {
                                        string topic = traitObj["topic"].ToString();
                                        string parameterName = traitObj["parameterName"].ToString();
                                        string parameterID = traitObj["parameterID"].ToString();
                                        EVETraitType traitType = traitObj["traitType"].ToString().ToEVETraitType();
                                        // The subclass decides whether this trait type is
                                        // supported. If its AddTrait creates nothing, FindAll
                                        // finds no trait and the entry has no effect. Otherwise
                                        // every trait of that type is overwritten, so when the
                                        // JSON lists two entries of one type, all such traits end
                                        // up with the ID and topic of the last entry.
                                        result.AddTrait(traitType);
                                        List<EVESmartHomeTrait> traitObjs = result.Traits.FindAll(x => x.TraitType == traitType);
                                        foreach(EVESmartHomeTrait eveTrait in traitObjs)
                                        {
                                            eveTrait.ParameterID = parameterID;
                                            eveTrait.Topic = topic;
                                            if(traitObj.ContainsKey("attributes"))
                                                if(traitObj["attributes"] is JObject attributesObj)
                                                    foreach(KeyValuePair<string, JToken> attribute in attributesObj)
                                                        eveTrait.AddAttribute(attribute.Key, attribute.Value);
                                        }
                                    }
                                }
                        if(jsonObj.ContainsKey("children"))
                            if(jsonObj["children"] is JArray children)
                                foreach(JToken child in children)
                                {
                                    // Each child is rebuilt by a recursive FromJSON call on its
                                    // text, so nesting can go to any depth. A child without
                                    // componentType gives null and is skipped.
                                    JObject childObj = (JObject)child;
                                    if(childObj != null)
                                    {
                                        EVEComponent childComponent = FromJSON(childObj.ToString());
                                        if(childComponent != null)
                                            result.Children.Add(childComponent);
                                    }
                                }
                        // A plugin may be given by number or by name, ignoring case: "1" and
                        // "GoogleHome" both map to GoogleHome. Unrecognised values are ignored,
                        // and repeats do not add a duplicate.
                        if(jsonObj.ContainsKey("smartHomePlugins"))
                            if(jsonObj["smartHomePlugins"] is JArray smartHomePlugins)
                                foreach(string plugin in smartHomePlugins)
                                    switch(plugin.ToLower())
                                    {
                                        case "0":
                                        case "alexa":
                                            if(!result.SmartHomePlugins.Contains(EVESmartHomePluginType.Alexa))
                                                result.SmartHomePlugins.Add(EVESmartHomePluginType.Alexa);
                                            break;
                                        case "1":
                                        case "googlehome":
                                            if(!result.SmartHomePlugins.Contains(EVESmartHomePluginType.GoogleHome))
                                                result.SmartHomePlugins.Add(EVESmartHomePluginType.GoogleHome);
                                            break;
                                        case "2":
                                        case "ifttt":
                                            if(!result.SmartHomePlugins.Contains(EVESmartHomePluginType.IFTTT))
                                                result.SmartHomePlugins.Add(EVESmartHomePluginType.IFTTT);
                                            break;
                                    }
                        if(jsonObj.ContainsKey("updateStateTopic"))
                            result.UpdateStateTopic = jsonObj["updateStateTopic"].ToString();
                        // Only text that bool.TryParse accepts, such as true or False, sets the
                        // flag; anything else leaves it at its default of false.
                        if(jsonObj.ContainsKey("ackNeeded2FA") && !string.IsNullOrEmpty(jsonObj["ackNeeded2FA"].ToString()) && bool.TryParse(jsonObj["ackNeeded2FA"].ToString(), out bool ackNeeded))
                            result.ACKNeeded = ackNeeded;
                        if(jsonObj.ContainsKey("pin2FA"))
                            result.Pin = jsonObj["pin2FA"].ToString();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Serializes through the JsonProperty names, including the members each subclass adds, and
        /// omits members that are null.
        /// </summary>
        public string ToJSON()
        {
            return JsonConvert.SerializeObject(this, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        public void UpdateTraitID(EVETraitType traitType, string newID)
        {
            UpdateTraitID(traitType, newID, "");
        }

        /// <summary>
        /// If no trait of this type exists, the subclass's AddTrait creates one, which may do
        /// nothing for an unsupported type. Otherwise every trait of that type gets the new ID and
        /// topic. The two-argument overload passes an empty topic, so it also clears any topic
        /// already set.
        /// </summary>
        public void UpdateTraitID(EVETraitType traitType, string newID, string topic)
        {
            List<EVESmartHomeTrait> parameters = Traits.FindAll(x => x.TraitType == traitType);
            if(parameters.Count == 0)
            {
                AddTrait(traitType, newID, topic);
            }
            else
            {
                foreach(EVESmartHomeTrait parameter in parameters)
                {
                    parameter.ParameterID = newID;
                    parameter.Topic = topic;
                }
            }
        }

        /// <summary>
        /// Checks if the given name is mine
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool ItsMe(string name)
        {
            // Comparison ignores case and spaces, so "Living Room" matches "livingroom". The main
            // name is checked first, then DefaultNames, then Nicknames. A null Name returns false.
            if(Name != null)
            {
                if(Name.Name.ToLower().Replace(" ", "") == name.ToLower().Replace(" ", ""))
                    return true;
                else
                {
                    foreach(string defaultName in Name.DefaultNames)
                        if(defaultName.ToLower().Replace(" ", "") == name.ToLower().Replace(" ", ""))
                            return true;
                    foreach(string nickName in Name.Nicknames)
                        if(nickName.ToLower().Replace(" ", "") == name.ToLower().Replace(" ", ""))
                            return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if a topic belongs to this component
        /// </summary>
        /// <param name="topic"></param>
        /// <returns></returns>
        public bool IsMyTopic(string topic)
        {
            // Returns true if any trait uses exactly this topic; unlike ItsMe, case and spaces
            // count here.
            foreach(EVESmartHomeTrait eveParameter in Traits)
            {
                if(eveParameter.Topic == topic)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Attenzione: valido solo per gli SL 100/300 infatti è stato appositamente aggiunto questo metodo!
        /// </summary>
        /// <returns></returns>
        public MqttMessage UpdateStates()
        {
            // Builds the request but does not send it: a message with no payload on
            // UpdateStateTopic plus a fixed suffix. With UpdateStateTopic "home/room1" the topic
            // is "home/room1/QUERY_COMPONENT_STATUS_REQUEST". If UpdateStateTopic is empty, the
            // topic starts with a slash.
            MqttMessage message = new MqttMessage();
            message.Payload = null;
            message.QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce;
            message.Retain = false;
            message.Topic = UpdateStateTopic + "/QUERY_COMPONENT_STATUS_REQUEST";
            return message;
        }

        #endregion

        #region Abstract Methods

        /// <summary>
        /// The value and MQTT methods let callers address data either by a trait's ParameterID or
        /// by trait type. FromJSON relies on AddTrait(traitType) and UpdateTraitID relies on the
        /// three-argument AddTrait, so a subclass's traits exist only if those overloads create
        /// them.
        /// </summary>
        public abstract bool UpdateValue(string parameterID, object data);
        public abstract bool UpdateValue(EVETraitType traitType, object data);
        public abstract MqttMessage UpdateMqtt(string parameterID, object data);
        public abstract MqttMessage UpdateMqtt(EVETraitType traitType, object data);
        public abstract void AddTrait(EVETraitType traitType);
        public abstract void AddTrait(EVETraitType traitType, string ID);
        public abstract void AddTrait(EVETraitType traitType, string ID, string topic);
        public abstract UpdateTraitInfo UpdateTraitByTopic(string topic, object data);
        /// <summary>
        /// JALROVEX is the default format; in the awning subclass it is also the form SetStates
        /// reads back.
        /// </summary>
        public abstract Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX);
        public abstract void SetStates(Dictionary<string, object> states);

        #endregion
    }
}
