/*
 * Describes a bed device restricted to the Modes, Scene and Toggles traits, and serializes it to
 * compact JSON. ToJSON writes each public property without [JsonIgnore], then replaces
 * "attributes" with one object built by merging the attribute objects in the order SetAttribute
 * received them. Only the attributes present when ToJSON runs are included.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device {
    public class GoogleSmartHomeBed : GoogleSmartHomeDevice {

        public string ID { get; set; } = "";

        /// <summary>
        /// Marked [JsonIgnore] like the three properties after it, so it is kept for callers but
        /// not output.
        /// </summary>
        [JsonIgnore]
        public List<GoogleSmartHomeLocalDescriptor> OtherDeviceIds { get; set; } = new List<GoogleSmartHomeLocalDescriptor>();

        [JsonIgnore]
        public string RoomHint { get; set; } = "";

        [JsonIgnore]
        public string Pin { get; set; } = "";

        [JsonIgnore]
        public bool ACKNeeded { get; set; } = false;

        public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.BED;

        public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();

        public List<GoogleSmartHomeDeviceTraitType> Traits { get; internal set; } = new List<GoogleSmartHomeDeviceTraitType>();

        /// <summary>
        /// WillReportState and IsOnline have no setters and stay true. Both are serialized.
        /// </summary>
        public bool WillReportState { get; } = true;

        public bool IsOnline { get; } = true;



        public List<object> Attributes { get; internal set; } = new List<object>();

        public void AddTrait(GoogleSmartHomeDeviceTraitType traitType) {
            // The trait is added only when it is Modes, Scene or Toggles and is not already
            // present. Otherwise the call has no effect.
            if (Traits.Contains(traitType) == false && (traitType == GoogleSmartHomeDeviceTraitType.Modes || traitType == GoogleSmartHomeDeviceTraitType.Scene || traitType == GoogleSmartHomeDeviceTraitType.Toggles)) {
                Traits.Add(traitType);
            }
        }

        public void Execute (GoogleSmartHomeDeviceTraitCommandType commandType, Dictionary<string, object> parameters) {

        }

        public Dictionary<string, object> Query () {

            return null;
        }

        public void RemoveTrait(GoogleSmartHomeDeviceTraitType traitType) {
            if (Traits.Contains(traitType)) {
                Traits.Remove(traitType);
            }
        }

        public void SetAttribute (object attribute) {
            // No duplicate check. An attribute added earlier wins any key conflict in ToJSON.
            Attributes.Add(attribute);
        }

        public string ToJSON() {
            JObject jResult = JObject.FromObject(this);

            try {
                // The key is cleared up front, so a merge that throws leaves null here rather than
                // the serialized attribute list.
                jResult["attributes"] = null;

                JObject augmentedAttributes = new JObject();

                foreach(object attribute in this.Attributes) {
                    try {
                        // An attribute that cannot be turned into a JSON object throws here and is
                        // skipped by the empty catch below.
                        JObject attributeAsObject = JObject.FromObject(attribute);
                        foreach(KeyValuePair<string, JToken> keyValue in attributeAsObject) {
                            // For example, attributes {x:1} then {x:2, y:3} merge to {x:1, y:3}.
                            // Values flagged by GoogleSmartHomeUtility.IsNullOrEmpty are not
                            // copied.
                            if (augmentedAttributes.ContainsKey(keyValue.Key) == false && GoogleSmartHomeUtility.IsNullOrEmpty(keyValue.Value) == false) {
                                augmentedAttributes.Add(keyValue.Key, keyValue.Value);
                            }
                        }
                    } catch { }
                }

                jResult["attributes"] = JObject.FromObject(augmentedAttributes, new JsonSerializer { NullValueHandling = NullValueHandling.Ignore });
            } catch { }

            return JsonConvert.SerializeObject(jResult, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
    }
}
