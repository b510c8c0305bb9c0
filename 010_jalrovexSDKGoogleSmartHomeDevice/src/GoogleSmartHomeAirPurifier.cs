/*
 * Represents an air purifier as a device whose JSON form is built by ToJSON. Traits are gated by
 * AddTrait and removed by RemoveTrait. Attribute objects collected by SetAttribute are flattened
 * into one "attributes" object when ToJSON runs, and overlapping keys resolve to the first
 * attribute added.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device {
    public class GoogleSmartHomeAirPurifier : GoogleSmartHomeDevice {

        public string ID { get; set; } = "";

        /// <summary>
        /// Properties marked [JsonIgnore] here are kept for callers but left out when ToJSON
        /// serializes this object.
        /// </summary>
        [JsonIgnore]
        public List<GoogleSmartHomeLocalDescriptor> OtherDeviceIds { get; set; } = new List<GoogleSmartHomeLocalDescriptor>();

        [JsonIgnore]
        public string RoomHint { get; set; } = "";

        [JsonIgnore]
        public string Pin { get; set; } = "";

        [JsonIgnore]
        public bool ACKNeeded { get; set; } = false;

        public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.AIRPURIFIER;

        public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();

        public List<GoogleSmartHomeDeviceTraitType> Traits { get; internal set; } = new List<GoogleSmartHomeDeviceTraitType>();

        /// <summary>
        /// WillReportState and IsOnline are fixed to true with no setter, and both are included in
        /// the JSON.
        /// </summary>
        public bool WillReportState { get; } = true;

        public bool IsOnline { get; } = true;



        public List<object> Attributes { get; internal set; } = new List<object>();

        public void AddTrait(GoogleSmartHomeDeviceTraitType traitType) {
            // The allowed traits are FanSpeed, Modes, OnOff and Toggles. A trait that is already
            // present, or one outside this list, leaves Traits unchanged.
            if (Traits.Contains(traitType) == false && (traitType == GoogleSmartHomeDeviceTraitType.FanSpeed || traitType == GoogleSmartHomeDeviceTraitType.Modes || traitType == GoogleSmartHomeDeviceTraitType.OnOff || traitType == GoogleSmartHomeDeviceTraitType.Toggles)) {
                Traits.Add(traitType);
            }
        }

        public void Execute (GoogleSmartHomeDeviceTraitCommandType commandType, Dictionary<string, object> parameters) {

        }

        public Dictionary<string, object> Query () {

            return null;
        }

        public void RemoveTrait(GoogleSmartHomeDeviceTraitType traitType) {
            // List.Remove drops only the first match. AddTrait keeps entries unique, but the
            // internal setter lets assembly code assign a list that contains repeats.
            if (Traits.Contains(traitType)) {
                Traits.Remove(traitType);
            }
        }

        public void SetAttribute (object attribute) {
            Attributes.Add(attribute);
        }

        public string ToJSON() {
            JObject jResult = JObject.FromObject(this);

            try {
                // Clearing the key before merging means that if the merge throws, the output holds
                // null here instead of the value produced by serialization.
                jResult["attributes"] = null;

                JObject augmentedAttributes = new JObject();

                foreach(object attribute in this.Attributes) {
                    try {
                        JObject attributeAsObject = JObject.FromObject(attribute);
                        foreach(KeyValuePair<string, JToken> keyValue in attributeAsObject) {
                            // If one attribute gives {speed:"low"} and a later one gives
                            // {speed:"high", mode:"auto"}, the result is {speed:"low",
                            // mode:"auto"}. Values flagged by GoogleSmartHomeUtility.IsNullOrEmpty
                            // are left out.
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
