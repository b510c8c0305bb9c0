/*
 * Models a door as a Device subclass that adds an opening percentage, a lock state and a password
 * string to the shared properties. Overridden members default to empty strings, a new ItemName and
 * an empty plugin list, and Traits and Attributes start null. ItemType is fixed to Door. Init
 * formats traits and attributes and returns true. ToJson appends the three door fields to the base
 * object.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalrovex.SDK.IoT.Spaces.Items
{
    public class Door : Device
    {

        public override string ID { get; set; } = "";
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override bool IsOnline { get; set; }
        public override string RoomName { get; set; } = "";
        public override ItemName Name { get; set; } = new ItemName();
        public override ItemType ItemType { get; } = ItemType.Door;
        public override List<DeviceTrait> Traits { get; set; }
        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();
        public override List<DeviceAttribute> Attributes { get; set; }
        public override DeviceSecurity SecuritySettings { get; set; }
        public override DeviceMessageEvent OnMessage { get; set; }

        public int OpenPercent { get; set; }
        /// <summary>
        /// Nullable so that an unknown lock state can be told apart from unlocked; while null it
        /// serializes as a JSON null.
        /// </summary>
        public bool? IsLocked { get; set; }
        public string Password { get; set; }

        public Door(string ID)
        {
            this.ID = ID;
        }

        public override bool Init()
        {
            string traits = "";
            // The guard keeps Substring from running on an empty string, since at least one comma
            // is appended before the trim.
            if (Traits != null && Traits.Count > 0)
            {
                foreach (DeviceTrait trait in Traits)
                {
                    traits += string.Format("\"{0}\",", trait.TraitType);
                }
                traits = traits.Substring(0, traits.Length - 1);
            }

            string attributes = "";
            if (Attributes != null && Attributes.Count > 0)
            {
                foreach (DeviceAttribute attribute in Attributes)
                {
                    // Values are inserted raw, so Name code with Value 7 becomes "code":7.
                    attributes += string.Format("\"{0}\":{1},", attribute.Name, attribute.Value);
                }
                attributes = attributes.Substring(0, attributes.Length - 1);
            }      

            

            return true;
        }
        public override JObject ToJson()
        {
            JObject obj = base.ToJson();

            // Each Add throws if the base JSON already contains the same key.
            obj.Add("open_percent", OpenPercent);
            obj.Add("is_locked", IsLocked);
            obj.Add("password", Password);
           
            return obj;
        }


    }
}
