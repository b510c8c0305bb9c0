/*
 * Represents a pressure cooker whose device type is fixed at PRESSURECOOKER and whose properties
 * and attached attribute objects are rendered as a single JSON string. AddTrait limits the trait
 * list to Cook, Modes, OnOff, StartStop, Timer and Toggles, and SetAttribute queues attribute
 * objects for later output. ToJSON first serializes the device's public properties, then swaps the
 * attributes entry for a merged object built from those queued attributes in insertion order.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device
{
    public class GoogleSmartHomePressureCooker : GoogleSmartHomeDevice
    {
        public string ID { get; set; } = "";

        public List<GoogleSmartHomeLocalDescriptor> OtherDeviceIds { get; set; } = new List<GoogleSmartHomeLocalDescriptor>();

        public string RoomHint { get; set; } = "";

        public string Pin { get; set; } = "";

        public bool ACKNeeded { get; set; } = false;

        public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.PRESSURECOOKER;

        public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();

        /// <summary>
        /// Filled through AddTrait, which keeps it free of duplicates; the internal setter limits
        /// replacing the whole list to code in the same assembly.
        /// </summary>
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
            // Both checks must pass: Timer is accepted once, a second Timer is ignored, and a
            // trait outside the six listed is dropped silently.
            if (!this.Traits.Contains(traitType) && (traitType == GoogleSmartHomeDeviceTraitType.Cook || traitType == GoogleSmartHomeDeviceTraitType.Modes || traitType == GoogleSmartHomeDeviceTraitType.OnOff || traitType == GoogleSmartHomeDeviceTraitType.StartStop || traitType == GoogleSmartHomeDeviceTraitType.Timer || traitType == GoogleSmartHomeDeviceTraitType.Toggles))
            {
                this.Traits.Add(traitType);
            }
        }

        public void RemoveTrait(GoogleSmartHomeDeviceTraitType traitType)
        {
            // Since AddTrait never adds a duplicate, removing the first match clears the trait;
            // removing an absent trait changes nothing.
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
                // Reset before merging so that a failure later in the outer try leaves null here
                // instead of the serialized list of raw attribute objects.
                deviceJSONObj["attributes"] = null;
                JObject attributesJSONobjAggregated = new JObject();
                foreach (object attribute in this.Attributes)
                {
                    try
                    {
                        // A failed conversion, such as for a value that is not a JSON object, is
                        // caught below and costs only this one attribute.
                        JObject attributeJSONObj = JObject.FromObject(attribute);
                        foreach (KeyValuePair<string, JToken> attributeField in attributeJSONObj)
                        {
                            // A field is taken from the first attribute that supplies it with a
                            // value GoogleSmartHomeUtility.IsNullOrEmpty does not flag; later
                            // attributes cannot overwrite it.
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
