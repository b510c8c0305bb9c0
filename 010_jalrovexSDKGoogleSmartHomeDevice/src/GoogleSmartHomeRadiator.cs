/*
 * Describes a radiator with the fixed device type RADIATOR and produces its JSON form from its
 * public properties and any attached attribute objects. AddTrait lets only Modes, OnOff and
 * Toggles into the trait list, each at most once. Attribute objects collect in a list through
 * SetAttribute. ToJSON merges their fields into one attributes object, with earlier entries taking
 * precedence, and writes the whole device as compact JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device
{
    public class GoogleSmartHomeRadiator : GoogleSmartHomeDevice
    {
        public string ID { get; set; } = "";

        public List<GoogleSmartHomeLocalDescriptor> OtherDeviceIds { get; set; } = new List<GoogleSmartHomeLocalDescriptor>();

        public string RoomHint { get; set; } = "";

        public string Pin { get; set; } = "";

        public bool ACKNeeded { get; set; } = false;

        /// <summary>
        /// Get-only with an initializer, so every radiator reports RADIATOR and nothing can
        /// reassign it after construction.
        /// </summary>
        public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.RADIATOR;

        public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();

        public List<GoogleSmartHomeDeviceTraitType> Traits { get; internal set; } = new List<GoogleSmartHomeDeviceTraitType>();

        public bool WillReportState
        {
            get; } = true;

        public bool IsOnline
        {
            get; } = true;

        public List<object> Attributes { get;  internal set; } = new List<object>();

        public void AddTrait(GoogleSmartHomeDeviceTraitType traitType)
        {
            // Any trait outside the three listed, or one already present, is ignored, with no
            // error or return value to signal it.
            if (!this.Traits.Contains(traitType) && (traitType == GoogleSmartHomeDeviceTraitType.Modes || traitType == GoogleSmartHomeDeviceTraitType.OnOff || traitType == GoogleSmartHomeDeviceTraitType.Toggles))
            {
                this.Traits.Add(traitType);
            }
        }

        public void RemoveTrait(GoogleSmartHomeDeviceTraitType traitType)
        {
            if (this.Traits.Contains(traitType))
            {
                this.Traits.Remove(traitType);
            }
        }

        public void Execute(GoogleSmartHomeDeviceTraitCommandType commandType, Dictionary<string, object> parameters)
        {
        }

        public Dictionary<string, object> Query()
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            return dictionary;
        }

        public void SetAttribute(object attribute)
        {
            this.Attributes.Add(attribute);
        }

        public string ToJSON()
        {
            // Serializes the public properties into a mutable JSON tree so that single entries can
            // be changed before output.
            JObject deviceJSONObj = JObject.FromObject(this);
            try
            {
                deviceJSONObj["attributes"] = null;
                JObject attributesJSONobjAggregated = new JObject();
                foreach (object attribute in this.Attributes)
                {
                    try
                    {
                        // An attribute that does not serialize to a JSON object throws here, and
                        // the inner catch skips it while the loop continues.
                        JObject attributeJSONObj = JObject.FromObject(attribute);
                        foreach (KeyValuePair<string, JToken> attributeField in attributeJSONObj)
                        {
                            // Example: attributes {x:1} then {x:2, y:3} merge to {x:1, y:3}; a
                            // value that GoogleSmartHomeUtility.IsNullOrEmpty flags is skipped, so
                            // a later attribute may still supply that key.
                            if (!attributesJSONobjAggregated.ContainsKey(attributeField.Key) && !GoogleSmartHomeUtility.IsNullOrEmpty(attributeField.Value))
                            {
                                attributesJSONobjAggregated.Add(attributeField.Key, attributeField.Value);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                deviceJSONObj["attributes"] = JObject.FromObject(attributesJSONobjAggregated, new JsonSerializer
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            }
            catch
            {
            }
            // Formatting.None writes the result on one line with no indentation.
            return JsonConvert.SerializeObject(deviceJSONObj, Formatting.None, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });
        }
    }
}
