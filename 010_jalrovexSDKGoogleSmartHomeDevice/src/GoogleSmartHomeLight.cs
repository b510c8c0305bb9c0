using jalrovex.SDK.Google.SmartHome.Device;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device
{
    /// <summary>
    /// Definition for Light device.
    /// </summary>
    public class GoogleSmartHomeLight : GoogleSmartHomeDevice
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
        /// This is get-only, so every light instance reports the same device type.
        /// </summary>
        public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.LIGHT;
        public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();
        /// <summary>
        /// The setter is internal, so the three-trait whitelist and the no-duplicates rule are
        /// enforced for callers outside the assembly. Execute relies on this list.
        /// </summary>
        public List<GoogleSmartHomeDeviceTraitType> Traits { get; internal set; } = new List<GoogleSmartHomeDeviceTraitType>();
        /// <summary>
        /// These two flags are get-only and always true, and they are included in every ToJSON
        /// result.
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
            /// Light devices can only support following traits:
            ///     1. Brightness
            ///     2. ColorSetting
            ///     3. OnOff
            /// Do not allow other type of traits to be appended regardless if appended from a list.
            if (!Traits.Contains(traitType)
                && (traitType == GoogleSmartHomeDeviceTraitType.Brightness || traitType == GoogleSmartHomeDeviceTraitType.OnOff || traitType == GoogleSmartHomeDeviceTraitType.ColorSetting))
                Traits.Add(traitType);
        }

        /// <summary>
        /// Attempt to remove a supported trait from a device if exists, otherwise no action made
        /// </summary>
        /// <param name="traitType"></param>
        public void RemoveTrait(GoogleSmartHomeDeviceTraitType traitType)
        {
            // AddTrait never adds a trait twice, so a single Remove call clears it. An absent
            // trait is a no-op.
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
            // Each command is acted on only when its matching trait has been added. Commands
            // without a case here are ignored, and the parameters are not read in this method.
            switch (commandType)
            {
                // BrightnessAbsolute requires the Brightness trait, so removing that trait turns
                // this command into a no-op.
                case GoogleSmartHomeDeviceTraitCommandType.BrightnessAbsolute:
                    if (this.Traits.Contains(GoogleSmartHomeDeviceTraitType.Brightness))
                    {
                        // Execution those parameters in your code
                    }
                    break;
                // ColorAbsolute is gated on ColorSetting, not on a trait with the same name as the
                // command.
                case GoogleSmartHomeDeviceTraitCommandType.ColorAbsolute:
                    if (this.Traits.Contains(GoogleSmartHomeDeviceTraitType.ColorSetting))
                    {
                        // Execution those parameters in your code
                    }
                    break;
                // The OnOff command and the OnOff trait share a name, but they are separate enums.
                case GoogleSmartHomeDeviceTraitCommandType.OnOff:
                    if (this.Traits.Contains(GoogleSmartHomeDeviceTraitType.OnOff))
                    {
                        // Execution those parameters in your code
                    }
                    break;
            }
        }

        /// <summary>
        /// Return a collection of attributes for the request device which result will contain specific detail to how the device currently operates/configured baesd on received trait(s)
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> Query()
        {
            // A new, empty dictionary is returned on each call, whatever traits are set.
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
            // This accepts any object unchecked, including null and duplicates. Objects that fail
            // to convert are dropped in ToJSON.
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
            // If the merge below throws, this initial conversion of the whole device is what gets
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
                // Attributes are merged in the order they were added. For example, a brightness
                // attribute added before a color attribute keeps any property name the two share.
                foreach (object attribute in this.Attributes)
                {
                    // A null or non-object attribute fails here and is skipped, and the others are
                    // still merged.
                    try
                    {
                        JObject jsonAttribute = Newtonsoft.Json.Linq.JObject.FromObject(attribute);
                        foreach (KeyValuePair<string, JToken> i in jsonAttribute)
                        {
                            // The merge is first-wins. For example, "x": 1 followed by "x": 2
                            // keeps 1. Null and empty values never reach the output.
                            if (!attributes.ContainsKey(i.Key) && !GoogleSmartHomeUtility.IsNullOrEmpty(i.Value))  // do not allow duplicate keys/properties and do not include empty (nulls) properties/values
                                attributes.Add(i.Key, i.Value);
                        }
                    }
                    catch { }
                }
                // The merged attributes are written here, with null values ignored.
                json["attributes"] = Newtonsoft.Json.Linq.JObject.FromObject(attributes, new JsonSerializer() { NullValueHandling = NullValueHandling.Ignore });
            }
            catch { }
            // The result is compact JSON, and null-valued properties are omitted.
            return JsonConvert.SerializeObject(json, Formatting.None, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
        }
    }
}
