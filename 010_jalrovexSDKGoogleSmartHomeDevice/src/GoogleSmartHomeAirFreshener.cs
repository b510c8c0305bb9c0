/*
 * Describes an air freshener as a device record with a restricted trait set and a list of
 * attribute objects. ToJSON combines these into compact JSON: it serializes the object, then folds
 * every attribute into one object stored under "attributes". The attribute list is only read at
 * ToJSON time, so calls to SetAttribute must come first.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device {
    public class GoogleSmartHomeAirFreshener : GoogleSmartHomeDevice {

        public string ID { get; set; } = "";

        /// <summary>
        /// OtherDeviceIds, RoomHint, Pin and ACKNeeded are all marked [JsonIgnore], so they are
        /// never part of the ToJSON output.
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
        /// This property is get-only and has a fixed initializer, so every instance reports
        /// AIRFRESHENER. Json.NET still writes it, because it serializes readable properties.
        /// </summary>
        public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.AIRFRESHENER;

        public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();

        public List<GoogleSmartHomeDeviceTraitType> Traits { get; internal set; } = new List<GoogleSmartHomeDeviceTraitType>();

        public bool WillReportState { get; } = true;

        public bool IsOnline { get; } = true;



        public List<object> Attributes { get; internal set; } = new List<object>();

        public void AddTrait(GoogleSmartHomeDeviceTraitType traitType) {
            // Accepts Modes, OnOff and Toggles, and ignores duplicates. A trait outside this set,
            // such as FanSpeed, is dropped without an error.
            if (Traits.Contains(traitType) == false && (traitType == GoogleSmartHomeDeviceTraitType.Modes || traitType == GoogleSmartHomeDeviceTraitType.OnOff || traitType == GoogleSmartHomeDeviceTraitType.Toggles)) {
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
            // Attributes are stored in call order. ToJSON resolves key clashes in favour of the
            // earlier one.
            Attributes.Add(attribute);
        }

        public string ToJSON() {
            JObject jResult = JObject.FromObject(this);

            try {
                jResult["attributes"] = null;

                JObject augmentedAttributes = new JObject();

                foreach(object attribute in this.Attributes) {
                    try {
                        // A failure here affects only the current attribute, because the inner
                        // catch moves on to the next one.
                        JObject attributeAsObject = JObject.FromObject(attribute);
                        foreach(KeyValuePair<string, JToken> keyValue in attributeAsObject) {
                            if (augmentedAttributes.ContainsKey(keyValue.Key) == false && GoogleSmartHomeUtility.IsNullOrEmpty(keyValue.Value) == false) {
                                augmentedAttributes.Add(keyValue.Key, keyValue.Value);
                            }
                        }
                    } catch { }
                }

                // The merged object is serialized again with a serializer set to ignore nulls
                // before it replaces the cleared key.
                jResult["attributes"] = JObject.FromObject(augmentedAttributes, new JsonSerializer { NullValueHandling = NullValueHandling.Ignore });
            } catch { }

            // Formatting.None produces single-line JSON.
            return JsonConvert.SerializeObject(jResult, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
    }
}
