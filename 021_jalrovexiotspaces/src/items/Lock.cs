/*
 * Models a lock as a Device with the item type fixed to Lock, adding a nullable locked state and a
 * password string. The ID is the only thing the constructor sets. Init joins Traits and Attributes
 * into comma-separated text and returns true. ToJson extends the base JSON object with is_locked
 * and password, writing both as they stand, with null for unset values.
 */
using jalrovex.iot.spaces;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.iot.spaces.items
{
    public class Lock : Device
    {
        public override string ID { get; set; } = "";
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override string RoomName { get; set; } = "";
        /// <summary>
        /// These two lists are left null by default; Init's null checks let it run on a lock that
        /// never received any.
        /// </summary>
        public override List<DeviceTrait> Traits { get; set; }
        public override List<DeviceAttribute> Attributes { get; set; }
        public override DeviceMessageEvent OnMessage { get; set; }
        public override ItemName Name { get; set; } = new ItemName();
        public override ItemType ItemType { get; } = ItemType.Lock;
        /// <summary>
        /// Null until set; ToJson then emits JSON null for is_locked.
        /// </summary>
        public bool? IsLocked { get; set; }
        public string Password { get; set; }
        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();

        public Lock(string ID)
        {
            this.ID = ID;
        }

        public override bool Init()
        {
            var traits = "";
            // Count must be above zero, or trimming an empty string would ask Substring for length
            // -1.
            if (Traits != null && Traits.Count > 0)
            {
                foreach (var trait in Traits)
                {
                    traits += string.Format("\"{0}\",", trait.TraitType);
                }
                // Removes the separator after the final entry, e.g. "A", turns into "A".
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
            // Every path ends here, so the result is always true.
            return true;
        }


        public override JObject ToJson()
        {
            var json = base.ToJson();
            // JObject.Add rejects a key already present, so is_locked and password must stay
            // distinct from the base object's keys.
            json.Add("is_locked", IsLocked);
            json.Add("password", Password);
            return json;
        }
    }
}
