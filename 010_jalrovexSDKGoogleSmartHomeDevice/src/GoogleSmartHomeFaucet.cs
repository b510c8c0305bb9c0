/*
 * Models a faucet as a GoogleSmartHomeDevice with the Dispense, Modes, OnOff and StartStop traits
 * allowed. Callers fill identity fields, add traits and attach attribute objects, then call
 * ToJSON. ToJSON serializes the public properties and replaces the attribute list with one object
 * whose keys come from all attributes, where the first non-empty value per key is kept.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device
{

    public class GoogleSmartHomeFaucet : GoogleSmartHomeDevice
    {
        /**
        *
        * Attributes
        *
        */
        public string ID { get; set; } = "";
        public List<GoogleSmartHomeLocalDescriptor> OtherDeviceIds { get; set; } = new List<GoogleSmartHomeLocalDescriptor>();
        public string RoomHint { get; set; } = "";
        public string Pin { get; set; } = "";
        public bool ACKNeeded { get; set; } = false;
        public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.FAUCET;
        public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();
        public List<GoogleSmartHomeDeviceTraitType> Traits { get; internal set; } = new List<GoogleSmartHomeDeviceTraitType>();
        public bool WillReportState { get; } = true;
        public bool IsOnline { get; } = true;
        /// <summary>
        /// Elements can be of any type. Only those that serialize to JSON objects contribute to
        /// ToJSON's merged "attributes".
        /// </summary>
        public List<Object> Attributes { get; internal set; } = new List<object>();

        /**
        *
        * Methods
        *
        */
        public void AddTrait(GoogleSmartHomeDeviceTraitType traitType)
        {
            // Only the four kinds listed, each at most once, get into the list. Every other
            // request is silently dropped.
            if (!Traits.Contains(traitType) && (
                traitType == GoogleSmartHomeDeviceTraitType.Dispense ||
                traitType == GoogleSmartHomeDeviceTraitType.Modes ||
                traitType == GoogleSmartHomeDeviceTraitType.OnOff ||
                traitType == GoogleSmartHomeDeviceTraitType.StartStop)) {
                Traits.Add(traitType);
            }
        }
        public void RemoveTrait(GoogleSmartHomeDeviceTraitType traitType)
        {
            if (Traits.Contains(traitType)) {
                Traits.Remove(traitType);
            }
        }
        public void Execute(GoogleSmartHomeDeviceTraitCommandType commandType, Dictionary<string, Object> parameters)
        {
        }
        public Dictionary<string, Object> Query()
        {
            Dictionary<string, Object> Response = new Dictionary<string, object>();

            return Response;
        }
        public void SetAttribute(Object attribute)
        {
            // Appends without checking for null, type or duplicates. Conflicts are resolved only
            // later in ToJSON, where the earlier attribute wins.
            Attributes.Add(attribute);
        }
        public string ToJSON()
        {
            JObject json = JObject.FromObject(this);
            try
            {
                json["attributes"] = null;
                JObject _attributes = new JObject();
                foreach (Object attribute in Attributes)
                {
                    try
                    {
                        JObject _attribute = JObject.FromObject(attribute);
                        foreach (KeyValuePair<string, JToken> _pair in _attribute)
                        {
                            // A key is copied only if it is not taken yet and its value is not
                            // judged null or empty by the utility. Merging {"a":1} and then
                            // {"a":2,"b":3} gives {"a":1,"b":3}.
                            if (!_attributes.ContainsKey(_pair.Key) && !GoogleSmartHomeUtility.IsNullOrEmpty(_pair.Value))
                            {
                                _attributes.Add(_pair.Key, _pair.Value);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                json["attributes"] = JObject.FromObject(_attributes, new JsonSerializer { NullValueHandling = NullValueHandling.Ignore });
            }
            catch
            {
            }
            return JsonConvert.SerializeObject(json, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
    }
}
