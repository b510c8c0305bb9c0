/*
 * Models a pet feeder device with the fixed type PETFEEDER and turns its identity, name, room
 * hint, traits and attribute objects into one JSON string. Traits enter through AddTrait, which
 * admits only Dispense, Modes, OnOff, StartStop and Toggles. Attribute objects enter through
 * SetAttribute. ToJSON serializes the public properties, then replaces the attributes entry with
 * one object merged from every stored attribute, so attributes must be set before it is called.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device
{
    public class GoogleSmartHomePetFeeder : GoogleSmartHomeDevice
    {
        public string ID { get; set; } = "";

        public List<GoogleSmartHomeLocalDescriptor> OtherDeviceIds { get; set; } = new List<GoogleSmartHomeLocalDescriptor>();

        public string RoomHint { get; set; } = "";

        public string Pin { get; set; } = "";

        public bool ACKNeeded { get; set; } = false;

        public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.PETFEEDER;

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
            // A trait is added only if it is absent and is one of the five feeder traits; a repeat
            // or any other trait is ignored without error, so AddTrait never creates duplicates.
            if (!this.Traits.Contains(traitType) && (traitType == GoogleSmartHomeDeviceTraitType.Dispense || traitType == GoogleSmartHomeDeviceTraitType.Modes || traitType == GoogleSmartHomeDeviceTraitType.OnOff || traitType == GoogleSmartHomeDeviceTraitType.StartStop || traitType == GoogleSmartHomeDeviceTraitType.Toggles))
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
            // Appends without checking for repeats; ToJSON later keeps the first value for any
            // shared field.
            this.Attributes.Add(attribute);
        }

        public string ToJSON()
        {
            JObject deviceJSONObj = JObject.FromObject(this);
            try
            {
                // Cleared first so that, if merging fails further on, this entry holds null rather
                // than the raw attribute list.
                deviceJSONObj["attributes"] = null;
                JObject attributesJSONobjAggregated = new JObject();
                foreach (object attribute in this.Attributes)
                {
                    try
                    {
                        // Throws for an attribute that does not serialize to a JSON object, and
                        // the inner catch then skips only that attribute.
                        JObject attributeJSONObj = JObject.FromObject(attribute);
                        foreach (KeyValuePair<string, JToken> attributeField in attributeJSONObj)
                        {
                            // Earlier attributes win: {a:1} followed by {a:3, c:4} merges to {a:1,
                            // c:4}, while a value flagged by GoogleSmartHomeUtility.IsNullOrEmpty
                            // is not copied and leaves the key open for a later attribute.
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
