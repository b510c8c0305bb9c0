/*
 * Models a dryer as a GoogleSmartHomeDevice with fixed type, state-reporting and online flags,
 * plus settable identity fields. Traits are limited to five kinds through AddTrait, while
 * SetAttribute collects arbitrary objects. ToJSON combines everything: it serializes the public
 * properties and merges the members of the collected attribute objects into one "attributes"
 * object. Attributes and traits added after ToJSON do not appear in a string that was already
 * produced.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device
{

    public class GoogleSmartHomeDryer : GoogleSmartHomeDevice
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
        public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.DRYER;
        public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();
        public List<GoogleSmartHomeDeviceTraitType> Traits { get; internal set; } = new List<GoogleSmartHomeDeviceTraitType>();
        public bool WillReportState { get; } = true;
        public bool IsOnline { get; } = true;
        /// <summary>
        /// Holds objects in the order they were added. ToJSON reads their public members, and when
        /// two objects share a member name, the earlier one supplies the value.
        /// </summary>
        public List<Object> Attributes { get; internal set; } = new List<object>();

        /**
        *
        * Methods
        *
        */
        public void AddTrait(GoogleSmartHomeDeviceTraitType traitType)
        {
            // Accepts Modes, OnOff, RunCycle, StartStop or Toggles, and only when not already
            // present. Other kinds and repeats are silently ignored.
            if (!Traits.Contains(traitType) && (
                traitType == GoogleSmartHomeDeviceTraitType.Modes ||
                traitType == GoogleSmartHomeDeviceTraitType.OnOff ||
                traitType == GoogleSmartHomeDeviceTraitType.RunCycle ||
                traitType == GoogleSmartHomeDeviceTraitType.StartStop ||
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
                json["attributes"] = null;
                JObject _attributes = new JObject();
                foreach (Object attribute in Attributes)
                {
                    try
                    {
                        // An attribute that serializes to something other than a JSON object
                        // throws here. That attribute alone is skipped.
                        JObject _attribute = JObject.FromObject(attribute);
                        foreach (KeyValuePair<string, JToken> _pair in _attribute)
                        {
                            // Keys are taken in list order, and the first non-empty value is kept.
                            // {"a":1} followed by {"a":2,"b":3} gives {"a":1,"b":3}.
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
