/*
 * Represents a dehydrator-type device and produces its JSON description in one line. AddTrait
 * takes traits from a six-item allow list, and SetAttribute queues attribute objects. ToJSON
 * serializes the public properties, then merges the queued attributes' properties into a single
 * attributes object in queue order.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device
{
    public class GoogleSmartHomeDehydrator : GoogleSmartHomeDevice
    {
        #region Properties
        /// <summary>
        /// Defaults to empty rather than null, so ignoring nulls in ToJSON does not drop it.
        /// </summary>
        public new string ID { get; set; } = "";
        public new List<GoogleSmartHomeLocalDescriptor> OtherDeviceIds { get; set; } = new List<GoogleSmartHomeLocalDescriptor>();

        public new string RoomHint { get; set; } = "";
        public new string Pin { get; set; } = "";
        public new bool ACKNeeded { get; set; } = false;

        [JsonProperty(Order = 1)]
        public new GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.DEHYDRATOR;

        /// <summary>
        /// Order 2 places Name after Type, and the default is a new name object rather than null.
        /// </summary>
        [JsonProperty(Order = 2)]
        public new GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();

        [JsonProperty(Order = 3)]
        public new List<GoogleSmartHomeDeviceTraitType> Traits { get; internal set; } = new List<GoogleSmartHomeDeviceTraitType>();

        [JsonProperty(Order = 4)]
        public new bool WillReportState { get; } = true;

        public new bool IsOnline { get; } = true;

        [JsonIgnore]
        public new List<object> Attributes { get; internal set; } = new List<object>();
        #endregion Properties

        #region Device Functions
        /// <summary>
        /// Cook, Modes, OnOff, StartStop, Timer and Toggles are the accepted traits, each stored
        /// once. For example, AddTrait(Timer) followed by AddTrait(Timer) leaves one Timer, and
        /// other traits are ignored.
        /// </summary>
        public void AddTrait(GoogleSmartHomeDeviceTraitType traitType)
        {
            if (!Traits.Contains(traitType))
            {
                switch (traitType)
                {
                    case GoogleSmartHomeDeviceTraitType.Cook:
                    case GoogleSmartHomeDeviceTraitType.Modes:
                    case GoogleSmartHomeDeviceTraitType.OnOff:
                    case GoogleSmartHomeDeviceTraitType.StartStop:
                    case GoogleSmartHomeDeviceTraitType.Timer:
                    case GoogleSmartHomeDeviceTraitType.Toggles:
                        Traits.Add(traitType);
                        break;
                }
            }
        }
        public void RemoveTrait(GoogleSmartHomeDeviceTraitType traitType)
        {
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
        /// <summary>
        /// No checks are made here; ToJSON later skips entries it cannot convert.
        /// </summary>
        public void SetAttribute(object attribute)
        {
            this.Attributes.Add(attribute);
        }
        public string ToJSON()
        {
            // Serializes the public properties; Attributes is marked JsonIgnore, so no attributes
            // key appears yet.
            JObject rslt = JObject.FromObject(this);

            try
            {
                rslt["attributes"] = null;
                JObject att = new JObject();
                foreach (object curAtt in this.Attributes)
                {
                    try
                    {
                        // FromObject throws when an attribute does not serialize to a JSON object,
                        // and the empty catch moves on to the next one.
                        JObject curATTJSON = JObject.FromObject(curAtt);
                        foreach (KeyValuePair<string, JToken> kp in curATTJSON)
                        {
                            // The first usable value per key wins: {"t":1} and {"t":2,"u":3} give
                            // {"t":1,"u":3}. Values flagged by IsNullOrEmpty are never stored.
                            if ((!att.ContainsKey(kp.Key)) && (!GoogleSmartHomeUtility.IsNullOrEmpty(kp.Value)))
                            {
                                att.Add(kp.Key, kp.Value);
                            }
                        }
                    }
                    catch { }
                }
                // An exception anywhere in the merge is swallowed by the outer catch, and
                // attributes then stays null.
                rslt["attributes"] = JObject.FromObject(att, new JsonSerializer() { NullValueHandling = NullValueHandling.Ignore });
            }
            catch { }

            return JsonConvert.SerializeObject(rslt, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });
        }
        #endregion Device Functions
    }
}
