/*
 * Models a smoke detector as a Device with the item type fixed to SmokeDetector and string
 * metadata defaulting to empty. The constructor stores only the ID. Init joins Traits and
 * Attributes into comma-separated text and returns true. ToJson returns the base device JSON with
 * nothing added, since the class keeps no detector-specific state.
 */
using jalrovex.iot.spaces;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.iot.spaces.items
{
    public class SmokeDetector : Device
    {
        public override string ID { get; set; } = "";
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override string RoomName { get; set; } = "";
        /// <summary>
        /// No initializer, so these lists are null on a new detector; Init copes with that.
        /// </summary>
        public override List<DeviceTrait> Traits { get; set; }
        public override List<DeviceAttribute> Attributes { get; set; }
        public override DeviceMessageEvent OnMessage { get; set; }
        public override ItemName Name { get; set; } = new ItemName();
        public override ItemType ItemType { get; } = ItemType.SmokeDetector;
        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();

        public SmokeDetector(string ID)
        {
            this.ID = ID;
        }

        public override bool Init()
        {
            var traits = "";
            // The null and Count checks keep an empty string away from Substring, which would
            // throw for length -1.
            if (Traits != null && Traits.Count > 0)
            {
                foreach (var trait in Traits)
                {
                    traits += string.Format("\"{0}\",", trait.TraitType);
                }
                // Removes the comma left after the final trait, so "A","B", becomes "A","B".
                traits = traits.Substring(0, traits.Length - 1);
            }
            var attributes = "";
            if (Attributes != null && Attributes.Count > 0)
            {
                foreach (var attribute in Attributes)
                {
                    // Attribute values are written raw, without quotes: "x":5 for name x and value
                    // 5.
                    attributes += string.Format("\"{0}\":{1},", attribute.Name, attribute.Value);
                }
                attributes = attributes.Substring(0, attributes.Length - 1);
            }
            // Always true; no path returns false.
            return true;
        }


        public override JObject ToJson()
        {
            return base.ToJson();
        }
    }
}
