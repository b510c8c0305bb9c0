using jalrovex.SDK.Google.SmartHome.Device;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device
{
    /// <summary>
    /// Definition for Gate device.
    /// </summary>
    public class GoogleSmartHomeGate : GoogleSmartHomeDevice
    {
        /// <summary>
        /// The setters below keep the empty-string and empty-list defaults unless a caller replaces
        /// them; ToJSON serializes whatever values they hold.
        /// </summary>
        public string ID { get; set; } = "";
        public List<GoogleSmartHomeLocalDescriptor> OtherDeviceIds { get; set; } = new List<GoogleSmartHomeLocalDescriptor>();
        public string RoomHint { get; set; } = "";
        public string Pin { get; set; } = "";
        public bool ACKNeeded { get; set; } = false;
        /// <summary>
        /// This is get-only, so every gate instance reports the same device type.
        /// </summary>
        public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.GATE;
        public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();
        /// <summary>
        /// The setter is internal, so callers outside the assembly must use AddTrait and
        /// RemoveTrait. That preserves the OpenClose-only rule and the no-duplicates rule.
        /// </summary>
        public List<GoogleSmartHomeDeviceTraitType> Traits { get; internal set; } = new List<GoogleSmartHomeDeviceTraitType>();
        /// <summary>
        /// These two flags are get-only and always true, and they appear in every ToJSON result.
        /// </summary>
        public bool WillReportState { get; } = true;
        public bool IsOnline { get; } = true;
        public List<object> Attributes { get; internal set; } = new List<object>();

        /// <summary>
        /// Attempt to add a trait to the list, checking if the trait type is compatible/available and not already added to the list before doing so
        /// </summary>
        /// <param name="traitType"></param>
        public void AddTrait(GoogleSmartHomeDeviceTraitType traitType)
        {
            /// Gate devices can only support following traits:
            ///     1. OpenClose
            /// Do not allow other type of traits to be appended regardless if appended from a list.
            if (!Traits.Contains(traitType) && traitType == GoogleSmartHomeDeviceTraitType.OpenClose)
                Traits.Add(traitType);
        }

        /// <summary>
        /// Attempt to remove a supported trait from a device if exists, otherwise no action made
        /// </summary>
        /// <param name="traitType"></param>
        public void RemoveTrait(GoogleSmartHomeDeviceTraitType traitType)
        {
            // AddTrait blocks duplicates, so removing the first match removes the trait
            // completely. An absent trait is a no-op.
            if (Traits.Contains(traitType))
                Traits.Remove(traitType);
        }

        /// <summary>
        /// Send command do device for execution
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="parameters"></param>
        public void Execute(GoogleSmartHomeDeviceTraitCommandType commandType, Dictionary<string, object> parameters)
        {
        }

        /// <summary>
        /// Return a collection of attributes for the request device which result will contain specific detail to how the device currently operates/configured baesd on received trait(s)
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> Query()
        {
            // A new, empty dictionary is returned on each call.
            Dictionary<string, object> result = new Dictionary<string, object>();
            return result;
        }

        /// <summary>
        /// Add attribute for specific device - attributes are supposed to be class model representing detail of a supported trait. For instance, a class named "GoogleSmartHomeDeviceAttribute_BrightnessTrait".
        /// If using this function to add custom attributes for traits, please make sure they are intended for a specific trait only in order to overcome the design limitation where attributes may be have duplicate property names in the model.
        /// </summary>
        /// <param name="attribute"></param>
        public void SetAttribute(object attribute)
        {
            // This accepts any object, including duplicates and null, without checking. Items that
            // cannot become a JSON object are skipped in ToJSON.
            this.Attributes.Add(attribute);
        }

        /// <summary>
        /// Format to Google smart home specification JSON format. Instead of properly formatting the model, a more customisation approach was defined in order to overcome reflection complication due
        /// to lack of feature in traits/attributes. The feature to enable traits/attributes on demand complicates the process to convert object model into JSON manually. The property named "attributes"
        /// is therefore leveraged to place in objects (or object descriptors) prior to the JSON serialization wheareas the attributes are as such as the content of the property reserved for traits/attributes.
        /// </summary>
        /// <returns></returns>
        public string ToJSON()
        {
            // If any step below throws, this initial conversion of the whole device is what gets
            // returned.
            JObject json = Newtonsoft.Json.Linq.JObject.FromObject(this);
            try
            {
                // Remove an entry which anticipates to have dynamic content placed by the attributes list
                json["attributes"] = null;

                // Compose a list of attributes defined by the actual attributes list and place the content with the existing entry named "attributes"
                // Group up all attributes as they are intended to go into the "attributes" entry which possibly will be duplicate forming
                // an error when attempting to place the complete content into the existing JSON entry
                JObject attributes = new JObject();
                // The order of addition decides which attribute wins when two share a property
                // name: the earlier one is kept.
                foreach (object attribute in this.Attributes)
                {
                    // This per-attribute catch means one bad entry, such as null or a non-object
                    // value, does not stop the others from being merged.
                    try
                    {
                        JObject jsonAttribute = Newtonsoft.Json.Linq.JObject.FromObject(attribute);
                        foreach (KeyValuePair<string, JToken> i in jsonAttribute)
                        {
                            // Keys are merged first-wins. For example, "x": 1 followed by "x": 2
                            // gives "x": 1 in the output.
                            if (!attributes.ContainsKey(i.Key) && !GoogleSmartHomeUtility.IsNullOrEmpty(i.Value))  // do not allow duplicate keys/properties and do not include empty (nulls) properties/values
                                attributes.Add(i.Key, i.Value);
                        }
                    }
                    catch { }
                }
                // The merged object is converted here with null values ignored.
                json["attributes"] = Newtonsoft.Json.Linq.JObject.FromObject(attributes, new JsonSerializer() { NullValueHandling = NullValueHandling.Ignore });
            }
            catch { }
            // The output is compact, with no indentation, and null-valued properties are omitted.
            return JsonConvert.SerializeObject(json, Formatting.None, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
        }
    }
}
