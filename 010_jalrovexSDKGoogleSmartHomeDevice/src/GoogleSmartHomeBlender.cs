/*
 * Represents a blender device and its JSON form. AddTrait allows six cooking-related and control
 * traits. SetAttribute collects attribute objects that ToJSON flattens into one "attributes"
 * object, in which the first occurrence of each key is kept and empty values are left out. The
 * rest of the JSON comes from the public properties that lack [JsonIgnore].
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device {
    public class GoogleSmartHomeBlender : GoogleSmartHomeDevice {

        public string ID { get; set; } = "";

        /// <summary>
        /// Properties marked [JsonIgnore] here and below are stored on the object but never appear
        /// in ToJSON output.
        /// </summary>
        [JsonIgnore]
        public List<GoogleSmartHomeLocalDescriptor> OtherDeviceIds { get; set; } = new List<GoogleSmartHomeLocalDescriptor>();

        [JsonIgnore]
        public string RoomHint { get; set; } = "";

        [JsonIgnore]
        public string Pin { get; set; } = "";

        [JsonIgnore]
        public bool ACKNeeded { get; set; } = false;

        /// <summary>
        /// Fixed to BLENDER with no setter, so the serialized type cannot differ between instances.
        /// </summary>
        public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.BLENDER;

        public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();

        public List<GoogleSmartHomeDeviceTraitType> Traits { get; internal set; } = new List<GoogleSmartHomeDeviceTraitType>();

        public bool WillReportState { get; } = true;

        public bool IsOnline { get; } = true;



        public List<object> Attributes { get; internal set; } = new List<object>();

        public void AddTrait(GoogleSmartHomeDeviceTraitType traitType) {
            // Accepted traits are Cook, Modes, OnOff, StartStop, Timer and Toggles, each at most
            // once. Any other trait leaves the list as it was.
            if (Traits.Contains(traitType) == false && (traitType == GoogleSmartHomeDeviceTraitType.Cook || traitType == GoogleSmartHomeDeviceTraitType.Modes || traitType == GoogleSmartHomeDeviceTraitType.OnOff || traitType == GoogleSmartHomeDeviceTraitType.StartStop || traitType == GoogleSmartHomeDeviceTraitType.Timer || traitType == GoogleSmartHomeDeviceTraitType.Toggles)) {
                Traits.Add(traitType);
            }
        }

        public void Execute (GoogleSmartHomeDeviceTraitCommandType commandType, Dictionary<string, object> parameters) {

        }

        public Dictionary<string, object> Query () {

            return null;
        }

        public void RemoveTrait(GoogleSmartHomeDeviceTraitType traitType) {
            // Only the first matching entry is removed. Uniqueness relies on AddTrait, because the
            // internal setter can assign any list.
            if (Traits.Contains(traitType)) {
                Traits.Remove(traitType);
            }
        }

        public void SetAttribute (object attribute) {
            // Adds in call order. Because earlier attributes win key clashes in ToJSON, the order
            // of calls affects the output.
            Attributes.Add(attribute);
        }

        public string ToJSON() {
            JObject jResult = JObject.FromObject(this);

            try {
                // Setting the key to null first keeps the serialized raw attribute list out of the
                // output if the merge fails.
                jResult["attributes"] = null;

                JObject augmentedAttributes = new JObject();

                foreach(object attribute in this.Attributes) {
                    try {
                        JObject attributeAsObject = JObject.FromObject(attribute);
                        foreach(KeyValuePair<string, JToken> keyValue in attributeAsObject) {
                            // If two attributes both define a key, only the first value is kept.
                            // For example, {speed:1} and {speed:3, timer:60} give {speed:1,
                            // timer:60}.
                            if (augmentedAttributes.ContainsKey(keyValue.Key) == false && GoogleSmartHomeUtility.IsNullOrEmpty(keyValue.Value) == false) {
                                augmentedAttributes.Add(keyValue.Key, keyValue.Value);
                            }
                        }
                    } catch { }
                }

                // Before storing, the merged object is copied through a serializer that ignores
                // nulls.
                jResult["attributes"] = JObject.FromObject(augmentedAttributes, new JsonSerializer { NullValueHandling = NullValueHandling.Ignore });
            } catch { }

            return JsonConvert.SerializeObject(jResult, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
    }
}
