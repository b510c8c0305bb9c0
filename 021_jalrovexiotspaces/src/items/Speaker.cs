/*
 * Models a speaker as a Device with the item type fixed to Speaker and string metadata defaulting
 * to empty. The constructor sets the ID and nothing else. Init joins Traits and Attributes into
 * comma-separated text and returns true. ToJson returns the base device JSON unchanged, because a
 * speaker holds no state beyond the shared device members.
 */
using jalrovex.iot.spaces;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.iot.spaces.items
{
    public class Speaker : Device
    {
        public override string ID { get; set; } = "";
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override string RoomName { get; set; } = "";
        /// <summary>
        /// Null until assigned; Init's null checks let it run on a speaker with neither list.
        /// </summary>
        public override List<DeviceTrait> Traits { get; set; }
        public override List<DeviceAttribute> Attributes { get; set; }
        public override DeviceMessageEvent OnMessage { get; set; }
        public override ItemName Name { get; set; } = new ItemName();
        public override ItemType ItemType { get; } = ItemType.Speaker;
        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();

        public Speaker(string ID)
        {
            this.ID = ID;
        }

        public override bool Init()
        {
            var traits = "";
            // Count must be positive, or trimming "" would pass length -1 to Substring and throw.
            if (Traits != null && Traits.Count > 0)
            {
                foreach (var trait in Traits)
                {
                    traits += string.Format("\"{0}\",", trait.TraitType);
                }
                // Drops the comma after the last entry: "A", becomes "A".
                traits = traits.Substring(0, traits.Length - 1);
            }
            var attributes = "";
            if (Attributes != null && Attributes.Count > 0)
            {
                foreach (var attribute in Attributes)
                {
                    // Values go in unquoted: name x with value 5 gives "x":5.
                    attributes += string.Format("\"{0}\":{1},", attribute.Name, attribute.Value);
                }
                attributes = attributes.Substring(0, attributes.Length - 1);
            }
            // No failure branch exists; Init always returns true.
            return true;
        }


        public override JObject ToJson()
        {
            return base.ToJson();
        }
    }
}
