/*
 * Models a drawer as a GoogleSmartHomeDevice that accepts only the OpenClose trait. State builds
 * up through AddTrait, RemoveTrait and SetAttribute. ToJSON then turns the public properties into
 * a JObject, merges the members of all attribute objects under an "attributes" key, and returns
 * the compact JSON string.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device
{
    
    public class GoogleSmartHomeDrawer : GoogleSmartHomeDevice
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
        public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.DRAWER;
        public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();
        /// <summary>
        /// The setter is internal, so code outside this assembly changes the list through AddTrait
        /// and RemoveTrait, or by editing the returned list itself.
        /// </summary>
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
            // The trait is added only if it is OpenClose and not already listed. Anything else is
            // dropped without notice.
            if (!Traits.Contains(traitType) && (traitType == GoogleSmartHomeDeviceTraitType.OpenClose)) {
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
                // This key holds null until the merge finishes. If a later step in this block
                // throws, the outer catch leaves the null in place.
                json["attributes"] = null;
                JObject _attributes = new JObject();
                foreach (Object attribute in Attributes)
                {
                    try
                    {
                        JObject _attribute = JObject.FromObject(attribute);
                        foreach (KeyValuePair<string, JToken> _pair in _attribute)
                        {
                            // Merging keeps the first non-empty value for each key. With {"a":1}
                            // then {"a":2,"b":3}, the result is {"a":1,"b":3}. An empty or null
                            // value is skipped and leaves the key open for a later attribute.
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
                // Converts the merged object again with null values ignored, and the result
                // replaces the null placeholder.
                json["attributes"] = JObject.FromObject(_attributes, new JsonSerializer { NullValueHandling = NullValueHandling.Ignore });
            }
            catch
            {
            }
            return JsonConvert.SerializeObject(json, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
    }
}
