/*
 * Models an AcUnit device whose string identity fields default to empty, whose ItemType is fixed
 * to ItemType.AcUnit, and whose Traits and Attributes stay null until assigned. The constructor
 * sets only ID. Init formats the trait and attribute lists into comma-separated text and returns
 * true whenever it completes, and ToJson returns the Device JSON with no extra keys.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.iot.spaces.items
{
    public class AcUnit : Device
    {
        #region access

        public override string ID { get; set; } = "";

        public override string HardwareVersion { get; set; } = "";

        public override string Manufacturer { get; set; } = "";

        public override string Model { get; set; } = "";

        public override string SoftwareVersion { get; set; } = "";

        public override string RoomName { get; set; } = "";

        public override List<DeviceTrait> Traits { get; set; }

        public override List<DeviceAttribute> Attributes { get; set; }

        public override ItemName Name { get; set; } = new ItemName();

        public override ItemType ItemType { get; } = ItemType.AcUnit;

        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();

        public override DeviceMessageEvent OnMessage { get; set; }

        #endregion
        #region construct
        public AcUnit(string ID)
        {
            this.ID = ID;
        }

        #endregion

        #region method

        public override bool Init()
        {
            string traits = "";
            
            // The count check keeps Substring from running on an empty string, where removing a
            // last character would throw; traits A and B give "A","B".
            if (Traits != null && Traits.Count > 0)
            {
                foreach (DeviceTrait trait in Traits)
                {
                    traits += $"\"{trait.TraitType}\",";
                }

                traits = traits.Substring(0, traits.Length - 1);
            }

            string attributes = "";
            
            if(Attributes!=null && Attributes.Count > 0)
            {
                foreach(DeviceAttribute attribute in Attributes)
                {
                    // Names are quoted but values go in as they format, so an attribute level with
                    // value 5 gives "level":5.
                    attributes += $"\"{attribute.Name}\":{attribute.Value},";
                }

                attributes = attributes.Substring(0, attributes.Length - 1);
            }

            return true;
        }

        public override JObject ToJson()
        {
            return base.ToJson();
        }
        #endregion
    }
}
