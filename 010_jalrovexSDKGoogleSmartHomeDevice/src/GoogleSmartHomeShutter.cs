/*
 * Represents a shutter with the fixed device type SHUTTER and turns its properties and attached
 * attribute objects into a single JSON string. AddTrait admits only Modes, OpenClose and Rotation,
 * each at most once. Attribute objects accumulate through SetAttribute. ToJSON serializes the
 * public properties, merges the attribute fields into one object with earlier objects winning, and
 * writes the result as compact JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device
{
    public class GoogleSmartHomeShutter : GoogleSmartHomeDevice
    {
        public string ID { get; set; } = "";

        public List<GoogleSmartHomeLocalDescriptor> OtherDeviceIds { get; set; } = new List<GoogleSmartHomeLocalDescriptor>();

        public string RoomHint { get; set; } = "";

        public string Pin { get; set; } = "";

        public bool ACKNeeded { get; set; } = false;

        /// <summary>
        /// Get-only with an initializer, so the type stays SHUTTER for every instance.
        /// </summary>
        public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.SHUTTER;

        public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();

        public List<GoogleSmartHomeDeviceTraitType> Traits { get; internal set; } = new List<GoogleSmartHomeDeviceTraitType>();

        public bool WillReportState
        {
            get; } = true;

        public bool IsOnline
        {
            get; } = true;

        /// <summary>
        /// Accepts any object type; ToJSON uses only those that serialize to a JSON object and
        /// ignores the rest.
        /// </summary>
        public List<object> Attributes { get;  internal set; } = new List<object>();

        public void AddTrait(GoogleSmartHomeDeviceTraitType traitType)
        {
            // A duplicate, or a trait outside Modes, OpenClose and Rotation, is dropped without
            // error.
            if (!this.Traits.Contains(traitType) && (traitType == GoogleSmartHomeDeviceTraitType.Modes || traitType == GoogleSmartHomeDeviceTraitType.OpenClose || traitType == GoogleSmartHomeDeviceTraitType.Rotation))
            {
                this.Traits.Add(traitType);
            }
        }

        public void RemoveTrait(GoogleSmartHomeDeviceTraitType traitType)
        {
            // One Remove is enough because AddTrait never adds the same trait twice; an absent
            // trait is a no-op.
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
            JObject deviceJSONObj = JObject.FromObject(this);
            try
            {
                // Nulled before merging so that a later failure leaves null here instead of the
                // raw attribute list.
                deviceJSONObj["attributes"] = null;
                JObject attributesJSONobjAggregated = new JObject();
                foreach (object attribute in this.Attributes)
                {
                    try
                    {
                        JObject attributeJSONObj = JObject.FromObject(attribute);
                        foreach (KeyValuePair<string, JToken> attributeField in attributeJSONObj)
                        {
                            // First value wins per key: {o:1} then {o:2, r:3} merges to {o:1,
                            // r:3}; values that GoogleSmartHomeUtility.IsNullOrEmpty flags are
                            // skipped, leaving the key for a later attribute.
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
            // Formatting.None yields one line with no indentation.
            return JsonConvert.SerializeObject(deviceJSONObj, Formatting.None, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });
        }
    }
}
