/*
 * Models a thermostat as a Device with the item type fixed to Thermostat, holding a nullable
 * measured temperature, a nullable setpoint and an active mode string. The constructor sets only
 * the ID. Init joins Traits and Attributes into comma-separated text and returns true. ToJson
 * appends temperature, setpoint and active_mode to the base device JSON, writing JSON null for any
 * value that was never set.
 */
using jalrovex.iot.spaces;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.iot.spaces.items
{
    public class Thermostat : Device
    {
        public override string ID { get; set; } = "";
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override string RoomName { get; set; } = "";
        /// <summary>
        /// No initializer, so these are null on a new thermostat; Init guards against that.
        /// </summary>
        public override List<DeviceTrait> Traits { get; set; }
        public override List<DeviceAttribute> Attributes { get; set; }
        public override DeviceMessageEvent OnMessage { get; set; }
        public override ItemName Name { get; set; } = new ItemName();
        public override ItemType ItemType { get; } = ItemType.Thermostat;
        /// <summary>
        /// All three start null. The class does not relate Temperature to Setpoint or check either
        /// against any range.
        /// </summary>
        public double? Temperature { get; set; }
        public double? Setpoint { get; set; }
        public string ActiveMode { get; set; }
        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();


        public Thermostat(string ID)
        {
            this.ID = ID;
        }

        public override bool Init()
        {
            var traits = "";
            // Count above zero keeps Substring from being called with length -1 on an empty
            // string.
            if (Traits != null && Traits.Count > 0)
            {
                foreach (var trait in Traits)
                {
                    traits += string.Format("\"{0}\",", trait.TraitType);
                }
                // Drops the trailing comma: "A","B", becomes "A","B".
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
            // Init has no failing branch and always returns true.
            return true;
        }


        public override JObject ToJson()
        {
            var json = base.ToJson();
            // JObject.Add throws when a key already exists, so these three names must not repeat
            // any key the base object writes.
            json.Add("temperature", Temperature);
            json.Add("setpoint", Setpoint);
            json.Add("active_mode", ActiveMode);
            return json;
        }
    }
}
