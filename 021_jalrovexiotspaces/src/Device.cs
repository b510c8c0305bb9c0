/*
 * Defines the abstract shape of a device item: hardware and software metadata, its room name,
 * traits, attributes, supported plugins and a message handler, all left to subclasses to
 * implement. ToJson flattens these into one JObject with snake_case keys. It passes each trait and
 * attribute to its own ToJson and writes null for any of the three collections that fails to
 * serialize.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace jalrovex.iot.spaces
{
    public abstract class Device : Item
    {
        public abstract string HardwareVersion { get; set; }
        public abstract string Manufacturer { get; set; }
        public abstract string Model { get; set; }
        public abstract string SoftwareVersion { get; set; }

        public abstract string RoomName { get; set; }

        public abstract List<DeviceTrait> Traits { get; set; }

        public abstract List<DeviceAttribute> Attributes { get; set; }

        public abstract List<PluginSupported> PluginsSupported { get; set; }
        /// <summary>
        /// Appends the three collection counts to the base text, counting a null list as 0; with 2
        /// traits, a null attribute list and 1 plugin the tail reads
        /// [TRAITS][2][ATTRIBUTES][0][PLUGINS_SUPPORTED][1].
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + "[TRAITS]["+(Traits!=null?Traits.Count.ToString():"0")+ "][ATTRIBUTES][" + (Attributes != null ? Attributes.Count.ToString() : "0") + "][PLUGINS_SUPPORTED][" + (PluginsSupported != null ? PluginsSupported.Count.ToString() : "0") + "]";
        }
        public override JObject ToJson()
        {
            JObject json = new JObject();
            json.Add("id", ID);
            // Name must be set before calling, since only the three collections below have a null
            // fallback.
            json.Add("name", Name.ToJson());
            json.Add("item_type", ItemType.ToString());
            json.Add("hardware_version", HardwareVersion);
            json.Add("manufacturer", Manufacturer);
            json.Add("model", Model);
            json.Add("software_version", SoftwareVersion);
            json.Add("room_name", RoomName);

            // A null Traits list makes the foreach throw, so the catch writes traits as null
            // rather than an empty array; the array is added only after the loop ends, so no
            // partial list is kept.
            try
            {
                JArray jarr = new JArray();
                foreach (DeviceTrait trait in Traits)
                {
                    jarr.Add(trait.ToJson());
                }
                json.Add("traits", jarr);
            }
            catch
            {
                json.Add("traits", null);
            }

            try
            {
                JArray jarr = new JArray();
                foreach (DeviceAttribute attribute in Attributes)
                {
                    jarr.Add(attribute.ToJson());
                }
                json.Add("attributes", jarr);
            }
            catch
            {
                json.Add("attributes", null);
            }

            try
            {
                
                json.Add("plugins_supported", JToken.FromObject(PluginsSupported));
            }
            catch 
            {
                json.Add("plugins_supported", null);
            }

            return json;
        }

        public abstract DeviceMessageEvent OnMessage { get; set; }
    }
}
