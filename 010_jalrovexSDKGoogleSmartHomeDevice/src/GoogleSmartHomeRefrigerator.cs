/*
 * Models a refrigerator device with the fixed type REFRIGERATOR and builds its JSON description
 * from its properties and attached attribute objects. AddTrait restricts traits to Modes, OnOff,
 * TemperatureControl and Toggles, each held once. SetAttribute appends attribute objects in call
 * order. ToJSON serializes the device, rebuilds the attributes entry by merging those objects
 * field by field, and returns the result as compact JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device
{
    public class GoogleSmartHomeRefrigerator : GoogleSmartHomeDevice
    {
        public string ID { get; set; } = "";

        public List<GoogleSmartHomeLocalDescriptor> OtherDeviceIds { get; set; } = new List<GoogleSmartHomeLocalDescriptor>();

        public string RoomHint { get; set; } = "";

        public string Pin { get; set; } = "";

        public bool ACKNeeded { get; set; } = false;

        public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.REFRIGERATOR;

        public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();

        public List<GoogleSmartHomeDeviceTraitType> Traits { get; internal set; } = new List<GoogleSmartHomeDeviceTraitType>();

        public bool WillReportState
        {
            get; } = true;

        public bool IsOnline
        {
            get; } = true;

        /// <summary>
        /// Holds caller-supplied objects of any type; only those that serialize to JSON objects
        /// contribute fields in ToJSON.
        /// </summary>
        public List<object> Attributes { get;  internal set; } = new List<object>();

        public void AddTrait(GoogleSmartHomeDeviceTraitType traitType)
        {
            // Adding TemperatureControl twice leaves one entry; adding a trait outside the four
            // listed leaves the list unchanged.
            if (!this.Traits.Contains(traitType) && (traitType == GoogleSmartHomeDeviceTraitType.Modes || traitType == GoogleSmartHomeDeviceTraitType.OnOff || traitType == GoogleSmartHomeDeviceTraitType.TemperatureControl || traitType == GoogleSmartHomeDeviceTraitType.Toggles))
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
            // No deduplication here; the order of calls decides which value ToJSON keeps for a
            // repeated field name.
            this.Attributes.Add(attribute);
        }

        public string ToJSON()
        {
            JObject deviceJSONObj = JObject.FromObject(this);
            try
            {
                // Set to null first so that, should the merge fail, the output does not carry the
                // raw attribute list under this key.
                deviceJSONObj["attributes"] = null;
                JObject attributesJSONobjAggregated = new JObject();
                foreach (object attribute in this.Attributes)
                {
                    try
                    {
                        JObject attributeJSONObj = JObject.FromObject(attribute);
                        // Each field of the current attribute is considered in turn; the outer
                        // loop keeps attribute order, so earlier attributes claim keys first.
                        foreach (KeyValuePair<string, JToken> attributeField in attributeJSONObj)
                        {
                            // With {t:4} then {t:6, m:1}, the merged result is {t:4, m:1}; values
                            // flagged by GoogleSmartHomeUtility.IsNullOrEmpty are skipped.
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
            return JsonConvert.SerializeObject(deviceJSONObj, Formatting.None, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });
        }
    }
}
