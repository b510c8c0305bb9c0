/*
 * Models a switch as a Device with the item type fixed to Switch, plus nullable on/off and
 * brightness state. The constructor stores only the ID. Init joins Traits and Attributes into
 * comma-separated text and returns true. ToJson adds on_off and brightness to the base device
 * JSON, and unlike Light it has no colour key. Unset values are written as JSON null.
 */
using jalrovex.iot.spaces;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.iot.spaces.items
{
    public class Switch : Device
    {
        public override string ID { get; set; } = "";
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override string RoomName { get; set; } = "";
        /// <summary>
        /// These lists have no initializer and begin null; Init's checks allow for that.
        /// </summary>
        public override List<DeviceTrait> Traits { get; set; }
        public override List<DeviceAttribute> Attributes { get; set; }
        public override DeviceMessageEvent OnMessage { get; set; }
        public override ItemName Name { get; set; } = new ItemName();
        public override ItemType ItemType { get; } = ItemType.Switch;
        /// <summary>
        /// Both start null, and ToJson then writes JSON null instead of false or 0.
        /// </summary>
        public bool? OnOff { get; set; }
        public double? Brightness { get; set; }
        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();

        public Switch(string ID)
        {
            this.ID = ID;
        }

        public override bool Init()
        {
            var traits = "";
            // The Count guard keeps an empty string from reaching Substring with length -1.
            if (Traits != null && Traits.Count > 0)
            {
                foreach (var trait in Traits)
                {
                    traits += string.Format("\"{0}\",", trait.TraitType);
                }
                // Strips the trailing comma: "A","B", becomes "A","B".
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
            // There is no failing path, so the method always returns true.
            return true;
        }


        public override JObject ToJson()
        {
            var json = base.ToJson();
            // JObject.Add throws on a duplicate key, so on_off and brightness must not already
            // come from base.ToJson.
            json.Add("on_off", OnOff);
            json.Add("brightness", Brightness);
            return json;
        }
    }
}
