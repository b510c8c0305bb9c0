/*
 * Models an air-conditioning unit as a device record and turns it into compact JSON. AddTrait and
 * RemoveTrait edit the Traits list, SetAttribute appends to Attributes, and ToJSON reads both.
 * ToJSON serializes the public properties that are not ignored, then replaces the attributes entry
 * with a single object merged from the appended attributes. Attributes must be added before ToJSON
 * is called to appear in its output.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device {
    public class GoogleSmartHomeAirConditioningUnit : GoogleSmartHomeDevice {

        public string ID { get; set; } = "";

        /// <summary>
        /// The four [JsonIgnore] properties starting here are kept on the object but are not
        /// written by ToJSON.
        /// </summary>
        [JsonIgnore]
        public List<GoogleSmartHomeLocalDescriptor> OtherDeviceIds { get; set; } = new List<GoogleSmartHomeLocalDescriptor>();

        [JsonIgnore]
        public string RoomHint { get; set; } = "";

        [JsonIgnore]
        public string Pin { get; set; } = "";

        [JsonIgnore]
        public bool ACKNeeded { get; set; } = false;

        public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.AC_UNIT;

        public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();

        public List<GoogleSmartHomeDeviceTraitType> Traits { get; internal set; } = new List<GoogleSmartHomeDeviceTraitType>();

        public bool WillReportState { get; } = true;

        public bool IsOnline { get; } = true;



        public List<object> Attributes { get; internal set; } = new List<object>();

        public void AddTrait(GoogleSmartHomeDeviceTraitType traitType) {
            // Only FanSpeed, Modes, OnOff, TemperatureSetting and Toggles are accepted, each once.
            // Any other trait, or a repeat, is dropped without an error.
            if (Traits.Contains(traitType) == false && (traitType == GoogleSmartHomeDeviceTraitType.FanSpeed || traitType == GoogleSmartHomeDeviceTraitType.Modes || traitType == GoogleSmartHomeDeviceTraitType.OnOff || traitType == GoogleSmartHomeDeviceTraitType.TemperatureSetting || traitType == GoogleSmartHomeDeviceTraitType.Toggles)) {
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
            // Appends with no duplicate check. Order matters, because ToJSON keeps the first
            // attribute's value when two attributes share a key.
            Attributes.Add(attribute);
        }

        public string ToJSON() {
            JObject jResult = JObject.FromObject(this);

            try {
                // Overwriting the key first means that a failure in the merge leaves null here,
                // rather than whatever JObject.FromObject put under this key.
                jResult["attributes"] = null;

                JObject augmentedAttributes = new JObject();

                foreach(object attribute in this.Attributes) {
                    try {
                        // An attribute that does not serialize to a JSON object, such as a plain
                        // string, throws here and is skipped by the empty catch.
                        JObject attributeAsObject = JObject.FromObject(attribute);
                        foreach(KeyValuePair<string, JToken> keyValue in attributeAsObject) {
                            // The first value for each key wins, and values flagged by
                            // GoogleSmartHomeUtility.IsNullOrEmpty are skipped, so attributes
                            // {a:1} then {a:2, b:3} merge to {a:1, b:3}.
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
