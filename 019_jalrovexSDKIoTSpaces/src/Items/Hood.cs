/*
 * Models a hood as a Device whose ItemType is fixed to Hood and has no setter. Callers fill the
 * overridden auto-properties after the constructor stores the ID. Init turns Traits and Attributes
 * into comma-joined text and returns true. ToJson returns the base JSON with no fields of its own.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.SDK.IoT.Spaces.Items
{
    public class Hood : Device
    {
        public override bool IsOnline { get; set; }

        /// <summary>
        /// Traits, Attributes, SecuritySettings and OnMessage start as null, while the string
        /// properties start empty, so Init tests for null before reading Count.
        /// </summary>
        public override System.Collections.Generic.List<DeviceTrait> Traits { get; set; }
        public override List<DeviceAttribute> Attributes { get; set; }
        public override DeviceSecurity SecuritySettings { get; set; }
        public override DeviceMessageEvent OnMessage { get; set; }
        public override string ID { get; set; } = "";
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override string RoomName { get; set; } = "";
        public override ItemName Name { get; set; } = new ItemName();
        public override ItemType ItemType { get; } = ItemType.Hood;
        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();

        public Hood(string ID)
        {
            this.ID = ID;
        }
        public override bool Init()
        {
            string strTraits = "";
            if (Traits != null && Traits.Count > 0)
            {
                foreach (var t in Traits)
                {
                    strTraits += $"\"{t.TraitType}\",";
                }
                // The guard ensures at least one entry, so dropping the last character only strips
                // the trailing comma: traits A and B become "A","B".
                strTraits = strTraits.Substring(0, strTraits.Length - 1);
            }
            string strAttributes = "";
            if (Attributes != null && Attributes.Count > 0)
            {
                foreach (var a in Attributes)
                {
                    strAttributes += $"\"{a.Name}\":{a.Value},";
                }
                strAttributes = strAttributes.Substring(0, strAttributes.Length - 1);
            }
            return true;
        }
        public override JObject ToJson()
        {
            JObject j = base.ToJson();
            return j;
        }
    }
}
