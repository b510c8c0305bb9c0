/*
 * Represents a scene with the fixed device type SCENE and serializes it, together with its
 * attached attribute objects, to a JSON string. AddTrait accepts the Scene trait alone, so it
 * never adds more than that one entry. ToJSON serializes the public properties and then replaces
 * the attributes entry with a single object merged from the stored attributes. The first attribute
 * to supply a field decides its value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device
{
    public class GoogleSmartHomeScene : GoogleSmartHomeDevice
    {
        public string ID { get; set; } = "";

        public List<GoogleSmartHomeLocalDescriptor> OtherDeviceIds { get; set; } = new List<GoogleSmartHomeLocalDescriptor>();

        public string RoomHint { get; set; } = "";

        public string Pin { get; set; } = "";

        public bool ACKNeeded { get; set; } = false;

        public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.SCENE;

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
            // Every trait other than Scene is ignored, and so is a second Scene.
            if (!this.Traits.Contains(traitType) && traitType == GoogleSmartHomeDeviceTraitType.Scene)
            {
                this.Traits.Add(traitType);
            }
        }

        public void RemoveTrait(GoogleSmartHomeDeviceTraitType traitType)
        {
            // Remove takes out the first match, which is the only one AddTrait can have added.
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
            // Attributes are kept in call order, which ToJSON relies on when two attributes share
            // a field name.
            this.Attributes.Add(attribute);
        }

        public string ToJSON()
        {
            JObject deviceJSONObj = JObject.FromObject(this);
            try
            {
                // Nulled before merging so that an error further on leaves null here rather than
                // the raw attribute objects.
                deviceJSONObj["attributes"] = null;
                JObject attributesJSONobjAggregated = new JObject();
                foreach (object attribute in this.Attributes)
                {
                    try
                    {
                        // Values that do not serialize to a JSON object throw here and are dropped
                        // by the inner catch without stopping the loop.
                        JObject attributeJSONObj = JObject.FromObject(attribute);
                        foreach (KeyValuePair<string, JToken> attributeField in attributeJSONObj)
                        {
                            // Keys are claimed by the first attribute offering a value not flagged
                            // by GoogleSmartHomeUtility.IsNullOrEmpty: {k:1} then {k:2, s:3}
                            // yields {k:1, s:3}.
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
