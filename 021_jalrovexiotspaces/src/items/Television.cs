/*
 * Models a television as a Device with the item type fixed to Television and string metadata
 * defaulting to empty. The constructor stores the ID only. Init turns Traits and Attributes into
 * comma-separated text and returns true. ToJson returns the base device JSON unchanged, because
 * the class defines no television state to serialize.
 */
using jalrovex.iot.spaces;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.iot.spaces.items
{
    public class Television : Device
    {
        public override string ID { get; set; } = "";
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override string RoomName { get; set; } = "";
        /// <summary>
        /// Null by default; Init checks both lists for null before looping.
        /// </summary>
        public override List<DeviceTrait> Traits { get; set; }
        public override List<DeviceAttribute> Attributes { get; set; }
        public override DeviceMessageEvent OnMessage { get; set; }
        public override ItemName Name { get; set; } = new ItemName();
        public override ItemType ItemType { get; } = ItemType.Television;
        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();

        public Television(string ID)
        {
            this.ID = ID;
        }

        public override bool Init()
        {
            var traits = "";
            // Without entries the trim would call Substring with length -1 and throw, so it runs
            // only for Count above zero.
            if (Traits != null && Traits.Count > 0)
            {
                foreach (var trait in Traits)
                {
                    traits += string.Format("\"{0}\",", trait.TraitType);
                }
                // Removes the comma after the last trait: "A","B", becomes "A","B".
                traits = traits.Substring(0, traits.Length - 1);
            }
            var attributes = "";
            if (Attributes != null && Attributes.Count > 0)
            {
                foreach (var attribute in Attributes)
                {
                    // Each attribute is appended as "name":value with the value unquoted, e.g.
                    // "x":5.
                    attributes += string.Format("\"{0}\":{1},", attribute.Name, attribute.Value);
                }
                attributes = attributes.Substring(0, attributes.Length - 1);
            }
            // Returns true on all paths.
            return true;
        }


        public override JObject ToJson()
        {
            return base.ToJson();
        }
    }
}
