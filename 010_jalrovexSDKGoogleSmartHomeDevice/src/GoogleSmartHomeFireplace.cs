/*
 * Models a fireplace as a GoogleSmartHomeDevice limited to the Modes, OnOff and Toggles traits.
 * Its type, state-reporting flag and online flag are fixed. Callers set identity fields and attach
 * attribute objects. ToJSON merges the members of the attached objects into a single "attributes"
 * object inside the serialized device and returns compact JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device
{

    public class GoogleSmartHomeFireplace : GoogleSmartHomeDevice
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
        /// <summary>
        /// This property is get-only with an initializer, so every instance reports FIREPLACE.
        /// </summary>
        public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.FIREPLACE;
        public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();
        public List<GoogleSmartHomeDeviceTraitType> Traits { get; internal set; } = new List<GoogleSmartHomeDeviceTraitType>();
        public bool WillReportState { get; } = true;
        public bool IsOnline { get; } = true;
        public List<Object> Attributes { get; internal set; } = new List<object>();

        /**
        *
        * Methods
        *
        */
        public void AddTrait(GoogleSmartHomeDeviceTraitType traitType)
        {
            // Accepts Modes, OnOff or Toggles, and only if not yet listed. Other kinds and repeats
            // are ignored without an error.
            if (!Traits.Contains(traitType) && (
                traitType == GoogleSmartHomeDeviceTraitType.Modes ||
                traitType == GoogleSmartHomeDeviceTraitType.OnOff ||
                traitType == GoogleSmartHomeDeviceTraitType.Toggles)) {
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
            Attributes.Add(attribute);
        }
        public string ToJSON()
        {
            JObject json = JObject.FromObject(this);
            try
            {
                // This key holds null until merging completes. If anything later in this block
                // throws, the outer catch keeps the null.
                json["attributes"] = null;
                JObject _attributes = new JObject();
                foreach (Object attribute in Attributes)
                {
                    try
                    {
                        JObject _attribute = JObject.FromObject(attribute);
                        foreach (KeyValuePair<string, JToken> _pair in _attribute)
                        {
                            // The first non-empty value for a key is kept. {"a":1} then
                            // {"a":2,"b":3} merges to {"a":1,"b":3}, and an empty value leaves the
                            // key for a later attribute.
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
            // Writes the JSON on one line with no indentation.
            return JsonConvert.SerializeObject(json, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
    }
}
