/*
 * Models a power outlet as a Device with the item type fixed to Outlet and a nullable on/off
 * state. The constructor records the ID only. Init turns Traits and Attributes into
 * comma-separated text and returns true. ToJson starts from the base device JSON and appends one
 * key, on_off, carrying that state, with JSON null when it has never been set.
 */
using jalrovex.iot.spaces;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.iot.spaces.items
{
    public class Outlet : Device
    {
        public override string ID { get; set; } = "";
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override string RoomName { get; set; } = "";
        /// <summary>
        /// Unlike the string metadata these lists get no default, so they are null on a fresh
        /// outlet; Init allows for that.
        /// </summary>
        public override List<DeviceTrait> Traits { get; set; }
        public override List<DeviceAttribute> Attributes { get; set; }
        public override DeviceMessageEvent OnMessage { get; set; }
        public override ItemName Name { get; set; } = new ItemName();
        public override ItemType ItemType { get; } = ItemType.Outlet;
        /// <summary>
        /// Starts null, meaning no state recorded yet; ToJson writes it as JSON null in that case.
        /// </summary>
        public bool? OnOff { get; set; }
        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();

        public Outlet(string ID)
        {
            this.ID = ID;
        }

        public override bool Init()
        {
            var traits = "";
            // Skips the trim for an empty or missing list, since Substring(0, -1) would throw.
            if (Traits != null && Traits.Count > 0)
            {
                foreach (var trait in Traits)
                {
                    traits += string.Format("\"{0}\",", trait.TraitType);
                }
                // Strips the comma the loop leaves after the last trait: "A","B", becomes "A","B".
                traits = traits.Substring(0, traits.Length - 1);
            }
            var attributes = "";
            if (Attributes != null && Attributes.Count > 0)
            {
                foreach (var attribute in Attributes)
                {
                    // Each attribute becomes "name":value with the value unquoted, e.g. "x":5.
                    attributes += string.Format("\"{0}\":{1},", attribute.Name, attribute.Value);
                }
                attributes = attributes.Substring(0, attributes.Length - 1);
            }
            // No branch returns false; the method always succeeds.
            return true;
        }


        public override JObject ToJson()
        {
            var json = base.ToJson();
            // JObject.Add throws on a duplicate key, so on_off must not already be written by the
            // base serializer.
            json.Add("on_off", OnOff);
            return json;
        }
    }
}
