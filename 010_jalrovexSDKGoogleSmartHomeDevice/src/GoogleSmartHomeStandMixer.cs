/*
 * Describes a stand mixer for smart home sync and produces its JSON form. Traits are chosen
 * through AddTrait and RemoveTrait, and extra attribute objects are collected through
 * SetAttribute. ToJSON serializes the public properties, then replaces the attributes entry with
 * one flat object merged from the collected attributes in list order. The device type and the
 * report-state and online flags are fixed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace jalrovex.SDK.Google.SmartHome.Device
{
    public class GoogleSmartHomeStandMixer : GoogleSmartHomeDevice
    {
        public string ID { get; set; } = "";
        public List<GoogleSmartHomeLocalDescriptor> OtherDeviceIds { get; set; } = new List<GoogleSmartHomeLocalDescriptor>();
        public string RoomHint { get; set; } = "";
        public string Pin { get; set; } = "";
        public bool ACKNeeded { get; set; } = false;

        public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.STANDMIXER;
        public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();
        public List<GoogleSmartHomeDeviceTraitType> Traits { get; internal set; } = new List<GoogleSmartHomeDeviceTraitType>();

        public bool WillReportState { get; } = true;
        public bool IsOnline { get; } = true;

        public List<object> Attributes { get; internal set; } = new List<object>();

        public void AddTrait(GoogleSmartHomeDeviceTraitType traitType)
        {
            // Cook, Modes, OnOff, StartStop and Toggles are the only accepted traits, and each is
            // added once. Unlisted traits and duplicates are dropped without notice.
            if (!Traits.Contains(traitType)
                && (traitType == GoogleSmartHomeDeviceTraitType.Cook || traitType == GoogleSmartHomeDeviceTraitType.Modes
                || traitType == GoogleSmartHomeDeviceTraitType.OnOff || traitType == GoogleSmartHomeDeviceTraitType.StartStop || traitType == GoogleSmartHomeDeviceTraitType.Toggles))
            {
                Traits.Add(traitType);
            }
        }
        public void RemoveTrait(GoogleSmartHomeDeviceTraitType traitType)
        {
            // Since duplicates never get in through AddTrait, a single Remove fully removes the
            // trait.
            if (Traits.Contains(traitType))
            {
                Traits.Remove(traitType);
            }
        }

        public void Execute(GoogleSmartHomeDeviceTraitCommandType commandType, Dictionary<string, object> parameters)
        {
        }
        public Dictionary<string, object> Query()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            return result;
        }
        public void SetAttribute(object attribute)
        {
            Attributes.Add(attribute);
        }

        public string ToJSON()
        {
            // This holds all public properties before the attributes merge.
            JObject json = JObject.FromObject(this);
            {
                try
                {
                    // Nulling the key first means an exception anywhere in the merge leaves no
                    // half-built value under it.
                    json["attributes"] = null;
                    JObject attributes = new JObject();
                    foreach (object attribute in this.Attributes)
                    {
                        {
                            // A failed conversion skips just that attribute. Later attributes are
                            // still merged.
                            try
                            {
                                JObject data = JObject.FromObject(attribute);
                                foreach (var key in data)
                                {
                                    {
                                        // The key check keeps the earliest value. For example,
                                        // {"speed":2} then {"speed":5,"bowl":"up"} merges to
                                        // {"speed":2,"bowl":"up"}.
                                        if (!attributes.ContainsKey(key.Key) && !GoogleSmartHomeUtility.IsNullOrEmpty(key.Value))
                                        {
                                            attributes.Add(key.Key, key.Value);
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                    json["attributes"] = JObject.FromObject(attributes, new JsonSerializer()
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });
                }
                catch { }
            }
            // The final text is one line.
            return JsonConvert.SerializeObject(json, Formatting.None, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
        }
    }
}
