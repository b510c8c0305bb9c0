/*
 * Models a light as a Device with a nullable on/off state, a nullable brightness and a color
 * string. The constructor stores only the ID, and callers set the rest. Init joins Traits and
 * Attributes into text and returns true, and ToJson extends the base JSON with the three light
 * fields.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.SDK.IoT.Spaces.Items
{
    public class Light: Device
    {

        public override bool IsOnline { get; set; }
        public override ItemType ItemType { get; }

        public override System.Collections.Generic.List<DeviceTrait> Traits { get; set; }
        public override List<DeviceAttribute> Attributes { get; set; }
        public override DeviceSecurity SecuritySettings { get; set; }
        public override DeviceMessageEvent OnMessage { get; set; }
        /// <summary>
        /// OnOff and Brightness are nullable, so ToJson writes an unset value as a JSON null.
        /// </summary>
        public bool? OnOff { get; set; }
        public double? Brightness { get; set; }
        public string Color { get; set; }
        public override string ID { get; set; } = "";
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override string RoomName { get; set; } = "";
        public override ItemName Name { get; set; } = new ItemName();
        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();

        public Light(string ID)
        {
            this.ID = ID;
        }
        public override bool Init()
        {
            string strTraits = "";
            if (Traits != null && Traits.Count > 0) {
                foreach (var t in Traits) {
                    strTraits += $"\"{t.TraitType}\",";
                }
                // This runs only when the list had entries, so the string ends in a comma and
                // cutting one character removes it; a single trait T leaves "T".
                strTraits = strTraits.Substring(0, strTraits.Length - 1);
            }
            string strAttributes = "";
            if (Attributes != null && Attributes.Count > 0) {
                foreach (var a in Attributes) {
                    strAttributes += $"\"{a.Name}\":{a.Value},";
                }
                strAttributes = strAttributes.Substring(0, strAttributes.Length - 1);
            }

            return true;
        }
        
        public override JObject ToJson() {
            JObject j = base.ToJson();

            // JObject.Add throws if the name is already present, so on_off, brightness and color
            // must not also come from the base ToJson.
            j.Add("on_off", OnOff);
            j.Add("brightness", Brightness);
            j.Add("color", Color);

            return j;
        }
    }
}
