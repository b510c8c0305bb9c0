/*
 * Models a shutter as a Device with the item type fixed to Shutter and integer open and rotation
 * percentages. The constructor sets only the ID. Init builds comma-joined text from Traits and
 * Attributes and returns true. ToJson appends open_percent and rotation_percent to the base device
 * JSON; because both fields are ints, a shutter never given values is written with 0 for each.
 */
using jalrovex.iot.spaces;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.iot.spaces.items
{
    public class Shutter : Device
    {
        public override string ID { get; set; } = "";
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override string RoomName { get; set; } = "";
        /// <summary>
        /// Both lists default to null; Init checks for null before iterating.
        /// </summary>
        public override List<DeviceTrait> Traits { get; set; }
        public override List<DeviceAttribute> Attributes { get; set; }
        public override DeviceMessageEvent OnMessage { get; set; }
        public override ItemName Name { get; set; } = new ItemName();
        public override ItemType ItemType { get; } = ItemType.Shutter;
        /// <summary>
        /// Defaults to 0 and is serialized exactly as stored. This class does not check that the
        /// value lies between 0 and 100.
        /// </summary>
        public int OpenPercent { get; set; }
        public int RotationPercent { get; set; }
        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();

        public Shutter(string ID)
        {
            this.ID = ID;
        }

        public override bool Init()
        {
            var traits = "";
            // Without a non-empty list the trim would call Substring with length -1, so the whole
            // step is skipped.
            if (Traits != null && Traits.Count > 0)
            {
                foreach (var trait in Traits)
                {
                    traits += string.Format("\"{0}\",", trait.TraitType);
                }
                // Strips the last comma: traits A and B end as "A","B".
                traits = traits.Substring(0, traits.Length - 1);
            }
            var attributes = "";
            if (Attributes != null && Attributes.Count > 0)
            {
                foreach (var attribute in Attributes)
                {
                    attributes += string.Format("\"{0}\":{1},", attribute.Name, attribute.Value);
                }
                attributes = attributes.Substring(0, attributes.Length - 1);
            }
            // Returns true whatever Traits and Attributes contain.
            return true;
        }


        public override JObject ToJson()
        {
            var json = base.ToJson();
            // JObject.Add throws when a key is already present, so these names must stay clear of
            // the base object's keys.
            json.Add("open_percent", OpenPercent);
            json.Add("rotation_percent", RotationPercent);
            return json;
        }
    }
}
