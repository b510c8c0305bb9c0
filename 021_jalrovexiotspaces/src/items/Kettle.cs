/*
 * Models a kettle as a Device whose item type is fixed to Kettle and whose string metadata starts
 * empty rather than null. The constructor stores only the ID. Init walks Traits and Attributes to
 * build comma-separated text and returns true, and ToJson hands back the base serializer's object
 * unchanged, adding no kettle-specific keys.
 */
using jalrovex.iot.spaces;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.iot.spaces.items
{
    public class Kettle : Device
    {
        public override string ID { get; set; } = "";
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override string RoomName { get; set; } = "";
        /// <summary>
        /// Traits and Attributes have no initializer, so they stay null until someone assigns them;
        /// Init checks for that before looping.
        /// </summary>
        public override List<DeviceTrait> Traits { get; set; }
        public override List<DeviceAttribute> Attributes { get; set; }
        public override DeviceMessageEvent OnMessage { get; set; }
        public override ItemName Name { get; set; } = new ItemName();
        public override ItemType ItemType { get; } = ItemType.Kettle;
        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();

        public Kettle(string ID)
        {
            this.ID = ID;
        }

        public override bool Init()
        {
            var traits = "";
            // The Count check keeps Substring off an empty string, where a length of -1 would
            // throw.
            if (Traits != null && Traits.Count > 0)
            {
                foreach (var trait in Traits)
                {
                    traits += string.Format("\"{0}\",", trait.TraitType);
                }
                // Drops the trailing comma: traits A and B give "A","B", and then "A","B".
                traits = traits.Substring(0, traits.Length - 1);
            }
            var attributes = "";
            if (Attributes != null && Attributes.Count > 0)
            {
                foreach (var attribute in Attributes)
                {
                    // Attribute values are placed unquoted, so name x with value 5 gives "x":5.
                    attributes += string.Format("\"{0}\":{1},", attribute.Name, attribute.Value);
                }
                attributes = attributes.Substring(0, attributes.Length - 1);
            }
            // Returns true on every path, whatever the lists hold.
            return true;
        }


        public override JObject ToJson()
        {
            return base.ToJson();
        }
    }
}
