/*
 * Models a fan as a GoogleSmartHomeDevice that allows the FanSpeed, Modes, OnOff and Toggles
 * traits. Identity and naming properties are plain settable values. Traits and attribute objects
 * accumulate through method calls. ToJSON serializes the whole object, then rebuilds its
 * "attributes" entry by merging the members of every collected attribute, and returns the result
 * as a compact JSON string.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device
{

    public class GoogleSmartHomeFan : GoogleSmartHomeDevice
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
        public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.FAN;
        public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();
        public List<GoogleSmartHomeDeviceTraitType> Traits { get; internal set; } = new List<GoogleSmartHomeDeviceTraitType>();
        /// <summary>
        /// Both flags are get-only and fixed at true, so they serialize as true for every instance.
        /// </summary>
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
            // The trait is added only if it is one of the four kinds listed and is not yet
            // present. A call with any other kind changes nothing.
            if (!Traits.Contains(traitType) && (
                traitType == GoogleSmartHomeDeviceTraitType.FanSpeed ||
                traitType == GoogleSmartHomeDeviceTraitType.Modes ||
                traitType == GoogleSmartHomeDeviceTraitType.OnOff ||
                traitType == GoogleSmartHomeDeviceTraitType.Toggles)) {
                Traits.Add(traitType);
            }
        }
        public void RemoveTrait(GoogleSmartHomeDeviceTraitType traitType)
        {
            // Removing a trait that was never added is a no-op. List.Remove takes out only the
            // first match.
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
                json["attributes"] = null;
                JObject _attributes = new JObject();
                foreach (Object attribute in Attributes)
                {
                    try
                    {
                        // Attributes whose serialized form is not a JSON object throw here and are
                        // skipped by the inner catch.
                        JObject _attribute = JObject.FromObject(attribute);
                        foreach (KeyValuePair<string, JToken> _pair in _attribute)
                        {
                            // The earliest non-empty value wins for each key. {"a":1} then
                            // {"a":2,"b":3} yields {"a":1,"b":3}.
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
