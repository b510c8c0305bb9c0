/*
 * Models a light as a Device with the item type fixed to Light, plus nullable power, brightness
 * and colour state. The constructor sets only the ID. Init builds comma-joined text from Traits
 * and Attributes and returns true. ToJson takes the base object and appends on_off, brightness and
 * color after it, so the light's own state rides along with the shared device fields.
 */
using jalrovex.iot.spaces;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.iot.spaces.items
{
    public class Light : Device
    {
        public override ItemType ItemType { get; } = ItemType.Light;
        public override string ID { get; set; } = "";
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override string RoomName { get; set; } = "";
        /// <summary>
        /// No default here, so both lists are null until assigned, which is why Init tests for null
        /// first.
        /// </summary>
        public override List<DeviceTrait> Traits { get; set; }
        public override List<DeviceAttribute> Attributes { get; set; }
        public override DeviceMessageEvent OnMessage { get; set; }
        public override ItemName Name { get; set; } = new ItemName();
        /// <summary>
        /// OnOff, Brightness and Color start null; ToJson writes a null one as JSON null rather
        /// than leaving the key out.
        /// </summary>
        public bool? OnOff { get; set; }
        public double? Brightness { get; set; }
        public string Color { get; set; }
        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();

        public Light(string ID)
        {
            this.ID = ID;
        }

        public override bool Init()
        {
            var traits = "";
            // Without the Count guard an empty list would reach Substring with length -1 and
            // throw.
            if (Traits != null && Traits.Count > 0)
            {
                foreach (var trait in Traits)
                {
                    traits += string.Format("\"{0}\",", trait.TraitType);
                }
                // Cuts the last character, the comma left by the loop: "A","B", becomes "A","B".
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
            // Init has no failing branch and always reports true.
            return true;
        }

        public override JObject ToJson()
        {
            var json = base.ToJson();
            // JObject.Add throws if the base object already holds a key of the same name, so these
            // three keys must not clash with any the base writes.
            json.Add("on_off", OnOff);
            json.Add("brightness", Brightness);
            json.Add("color", Color);
            return json;
        }
    }
}
