/*
 * Device kind with no type-specific handling. The constructor takes the ID, ItemType is fixed to
 * GenericDevice, and the other properties can be set by the caller.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.iot.spaces
{
    public class GenericDevice : Device
    {
        public override List<DeviceTrait> Traits { get; set; }
        public override List<DeviceAttribute> Attributes { get; set; }
        public override DeviceMessageEvent OnMessage { get; set; }
        public override string ID { get; set; } = "";
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override string RoomName { get; set; } = "";
        public override ItemName Name { get; set; } = new ItemName();
        public override ItemType ItemType { get; } = ItemType.GenericDevice;
        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();

        public GenericDevice(string ID)
        {
            this.ID = ID;
        }
        /// <summary>
        /// Traits and Attributes are each read only when non-null and non-empty. The method returns
        /// true in every case.
        /// </summary>
        public override bool Init()
        {
            string jTraits = "";
            if (this.Traits != null && this.Traits.Count > 0)
            {
                foreach (DeviceTrait trait in this.Traits)
                {
                    // Trait names are quoted and comma-joined. For example, OnOff and Brightness
                    // give "OnOff","Brightness" once the trailing comma is cut.
                    jTraits += string.Format("\"{0}\",", trait.TraitType);
                }
                jTraits = jTraits.Substring(0, jTraits.Length - 1);
            }

            string jAttributes = "";
            if (this.Attributes != null && this.Attributes.Count > 0)
            {
                foreach (DeviceAttribute attribute in this.Attributes)
                {
                    // Each attribute becomes a name:value pair with the value inserted unquoted.
                    // For example, colorModel with value "rgb" in quotes gives "colorModel":"rgb".
                    jAttributes += string.Format("\"{0}\":{1},", attribute.Name, attribute.Value);
                }
                jAttributes = jAttributes.Substring(0, jAttributes.Length - 1);
            }
            return true;
        }
        public override JObject ToJson()
        {
            JObject jItem = new JObject();
            return jItem;
        }
    }
}
