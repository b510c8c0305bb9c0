/*
 * Models a dishwasher as a GoogleSmartHomeDevice with settable identity and naming properties, a
 * device type fixed by the class, and two lists that calls fill over time. AddTrait accepts only
 * the trait kinds this class allows, and never the same one twice. SetAttribute appends objects
 * without any check. ToJSON serializes the public properties and folds every attribute object into
 * one merged "attributes" object, so traits and attributes should be in place before it is called.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device
{

    public class GoogleSmartHomeDishwasher : GoogleSmartHomeDevice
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
        public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.DISHWASHER;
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
            // A trait is added only when it is not already present and is one of the five kinds
            // listed. Any other kind, or a repeat, is dropped without an error, so the list stays
            // free of duplicates when filled this way.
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
                        // An attribute whose serialized form is not a JSON object, such as a plain
                        // string, throws here. The inner catch skips only that attribute and keeps
                        // what was already merged.
                        JObject _attribute = JObject.FromObject(attribute);
                        foreach (KeyValuePair<string, JToken> _pair in _attribute)
                        {
                            // The first writer wins for each key. Given {"a":1} and then
                            // {"a":2,"b":3}, the merge gives {"a":1,"b":3}. A value the utility
                            // judges null or empty is not added, so a later attribute can still
                            // fill that key.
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
            // Produces the result as one line with no indentation or line breaks.
            return JsonConvert.SerializeObject(json, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
    }
}
