/*
 * Models a scene as a Device with the item type fixed to Scene, carrying nullable running and
 * deactivating flags. The constructor sets only the ID. Init builds comma-joined text from Traits
 * and Attributes and returns true. ToJson appends is_running and is_being_deactivated to the base
 * device JSON, writing JSON null for a flag that was never set, so consumers see three possible
 * states per flag.
 */
using jalrovex.iot.spaces;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.iot.spaces.items
{
    public class Scene : Device
    {
        public override string ID { get; set; } = "";
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override string RoomName { get; set; } = "";
        /// <summary>
        /// No default, so a new scene has null lists; Init's null checks keep it from failing on
        /// them.
        /// </summary>
        public override List<DeviceTrait> Traits { get; set; }
        public override List<DeviceAttribute> Attributes { get; set; }
        public override DeviceMessageEvent OnMessage { get; set; }
        public override ItemName Name { get; set; } = new ItemName();
        public override ItemType ItemType { get; } = ItemType.Scene;
        /// <summary>
        /// Both flags are null until assigned, and the two are independent of each other; this
        /// class never sets one from the other.
        /// </summary>
        public bool? IsRunning { get; set; }
        public bool? IsBeingDeactivated { get; set; }
        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();

        public Scene(string ID)
        {
            this.ID = ID;
        }

        public override bool Init()
        {
            var traits = "";
            // A missing or empty list skips the loop and the trim, since trimming "" would throw.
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
            // Init cannot report failure here; it returns true every time.
            return true;
        }


        public override JObject ToJson()
        {
            var json = base.ToJson();
            // JObject.Add throws on a repeated key, so these two names must not collide with keys
            // the base writes.
            json.Add("is_running", IsRunning);
            json.Add("is_being_deactivated", IsBeingDeactivated);
            return json;
        }
    }
}
