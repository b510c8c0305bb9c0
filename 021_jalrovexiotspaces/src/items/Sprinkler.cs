/*
 * Models a sprinkler as a Device with the item type fixed to Sprinkler and empty-string metadata
 * defaults. The constructor records only the ID. Init builds comma-joined text from Traits and
 * Attributes and returns true. ToJson returns the base device JSON as it stands, since a sprinkler
 * carries no fields of its own to add to it.
 */
using jalrovex.iot.spaces;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.iot.spaces.items
{
    public class Sprinkler : Device
    {
        public override string ID { get; set; } = "";
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override string RoomName { get; set; } = "";
        /// <summary>
        /// No default, so both lists are null on a new sprinkler; Init checks before iterating.
        /// </summary>
        public override List<DeviceTrait> Traits { get; set; }
        public override List<DeviceAttribute> Attributes { get; set; }
        public override DeviceMessageEvent OnMessage { get; set; }
        public override ItemName Name { get; set; } = new ItemName();
        public override ItemType ItemType { get; } = ItemType.Sprinkler;
        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();

        public Sprinkler(string ID)
        {
            this.ID = ID;
        }

        public override bool Init()
        {
            var traits = "";
            // Skips the trim for a missing or empty list, where Substring(0, -1) would throw.
            if (Traits != null && Traits.Count > 0)
            {
                foreach (var trait in Traits)
                {
                    traits += string.Format("\"{0}\",", trait.TraitType);
                }
                // Cuts the final comma, so traits A and B end as "A","B".
                traits = traits.Substring(0, traits.Length - 1);
            }
            var attributes = "";
            if (Attributes != null && Attributes.Count > 0)
            {
                foreach (var attribute in Attributes)
                {
                    // The attribute value is placed without quotes, e.g. "x":5.
                    attributes += string.Format("\"{0}\":{1},", attribute.Name, attribute.Value);
                }
                attributes = attributes.Substring(0, attributes.Length - 1);
            }
            // Always returns true, whatever the lists hold.
            return true;
        }


        public override JObject ToJson()
        {
            return base.ToJson();
        }
    }
}
