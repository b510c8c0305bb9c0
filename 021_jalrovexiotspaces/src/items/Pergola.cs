/*
 * Models a pergola as a Device with the item type fixed to Pergola and two integer percentages for
 * opening and rotation. The constructor stores only the ID. Init builds comma-joined text from
 * Traits and Attributes and returns true. ToJson adds open_percent and rotation_percent to the
 * base device JSON; since both are plain ints, they always appear as numbers and never as null.
 */
using jalrovex.iot.spaces;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.iot.spaces.items
{
    public class Pergola : Device
    {
        public override string ID { get; set; } = "";
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override string RoomName { get; set; } = "";
        /// <summary>
        /// Null by default; Init's null checks cover a pergola built without traits or attributes.
        /// </summary>
        public override List<DeviceTrait> Traits { get; set; }
        public override List<DeviceAttribute> Attributes { get; set; }
        public override DeviceMessageEvent OnMessage { get; set; }
        public override ItemName Name { get; set; } = new ItemName();
        public override ItemType ItemType { get; } = ItemType.Pergola;
        /// <summary>
        /// Non-nullable, so an unset value reads as 0 and serializes as 0. Nothing in this class
        /// limits either value to a range.
        /// </summary>
        public int OpenPercent { get; set; }
        public int RotationPercent { get; set; }
        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();


        public Pergola(string ID)
        {
            this.ID = ID;
        }

        public override bool Init()
        {
            var traits = "";
            // The guard keeps an empty list from reaching Substring with a negative length.
            if (Traits != null && Traits.Count > 0)
            {
                foreach (var trait in Traits)
                {
                    traits += string.Format("\"{0}\",", trait.TraitType);
                }
                // Trims the final comma: one trait A gives "A", and then "A".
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
            // Always returns true; no input makes Init fail.
            return true;
        }


        public override JObject ToJson()
        {
            var json = base.ToJson();
            // JObject.Add throws if the key already exists, so these names must not overlap with
            // keys from base.ToJson.
            json.Add("open_percent", OpenPercent);
            json.Add("rotation_percent", RotationPercent);
            return json;
        }
    }
}
