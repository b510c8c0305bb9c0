/*
 * Describes a device of generic type with the same settable properties as other devices, whose
 * Traits and Attributes are assigned after construction. Init walks both lists to build
 * comma-joined text forms and returns true.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.SDK.IoT.Spaces
{
    public class GenericDevice : Device
    {
        #region Properties
        public override string ID { get; set; } = "";
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override bool IsOnline { get; set; }
        public override string RoomName { get; set; } = "";
        public override ItemName Name { get; set; } = new ItemName();
        /// <summary>
        /// Fixed to ItemType.GenericDevice with no setter.
        /// </summary>
        public override ItemType ItemType { get; } = ItemType.GenericDevice;

        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();
        /// <summary>
        /// Traits and Attributes start as null; Init checks for null before reading them.
        /// </summary>
        public override List<DeviceTrait> Traits { get; set; }
        public override List<DeviceAttribute> Attributes { get; set; }
        public override DeviceSecurity SecuritySettings { get; set; }
        public override DeviceMessageEvent OnMessage { get; set; }
        #endregion

        #region Constructors
        public GenericDevice(string ID) : base()
        {
            this.ID = ID;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns true in every case, including when both lists are null or empty.
        /// </summary>
        public override bool Init()
        {
            string traitTypes = "";
            if (Traits != null && Traits.Count > 0)
            {
                foreach (DeviceTrait tr in Traits)
                {
                    // Trait types are quoted and joined with commas, so OnOff and Brightness give
                    // "OnOff","Brightness" once the last comma is trimmed.
                    traitTypes += $"\"{tr.TraitType}\",";
                }

                // The Count check guarantees at least one trailing comma to trim.
                traitTypes = traitTypes.Substring(0, traitTypes.Length - 1);
            }

            string attributes = "";
            if (Attributes != null && Attributes.Count > 0)
            {
                foreach (DeviceAttribute a in Attributes)
                {
                    // Each attribute becomes "name":value with the value inserted as is, which
                    // matches the JSON fragments ParseVoiceDeviceJson stores: colorModel with
                    // "rgb" gives "colorModel":"rgb".
                    attributes += $"\"{a.Name}\":{a.Value},";
                }

                attributes = attributes.Substring(0, attributes.Length - 1);
            }

            return true;
        }

        public override JObject ToJson()
        {
            JObject result = new JObject();

            return result;
        }
        #endregion
    }
}
