/*
 * Models a water heater as a Device with no state beyond the base properties. ItemType is fixed to
 * WaterHeater, descriptive strings start empty and Name starts as a new ItemName. Its ToJson hands
 * back the base Device JSON unchanged.
 */
using System.Collections.Generic;
using System;
using Newtonsoft.Json.Linq;

namespace jalrovex.iot.spaces.items
{
    public class WaterHeater : Device
    {
        public override string ID { get; set; } = "";
        public override List<DeviceTrait> Traits { get; set; }
        public override List<DeviceAttribute> Attributes { get; set; }
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override string RoomName { get; set; } = "";
        public override ItemName Name { get; set; } = new ItemName();
        public override ItemType ItemType => ItemType.WaterHeater;
        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();
        public override DeviceMessageEvent OnMessage { get; set; }
        public WaterHeater(string ID) => this.ID = ID;

        #region Metodi implementati
        /// <summary>
        /// Joins trait types and name:value attribute pairs into comma-separated strings, trims the
        /// final comma from each, and returns true in every case, including null or empty lists.
        /// </summary>
        public override bool Init()
        {
            string strTraits = "";
            // The Count check keeps the Substring below from seeing an empty string, where a
            // length of minus one would throw.
            if (Traits != null && Traits.Count > 0)
            {
                foreach (var trait in Traits)
                {
                    strTraits += String.Format("\"{0}\",", trait.TraitType);
                }
                strTraits = strTraits.Substring(0, strTraits.Length - 1);
            }
            string strAttributes = "";
            if (Attributes != null && Attributes.Count > 0)
            {
                foreach (var attribute in Attributes)
                {
                    strAttributes += String.Format("\"{0}\":{1},", attribute.Name, attribute.Value);
                }
                strAttributes = strAttributes.Substring(0, strAttributes.Length - 1);
            }
            return true;
        }
        /// <summary>
        /// Adds nothing, so the output holds exactly the keys that base.ToJson writes.
        /// </summary>
        public override JObject ToJson()
        {
            JObject result = base.ToJson();
            return result;
        }
        #endregion
        #region Converters
        #endregion
    }
}
