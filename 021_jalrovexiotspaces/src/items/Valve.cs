/*
 * Models a valve as a Device that adds an open percentage. Identity and descriptive strings
 * default to empty, Name defaults to a fresh ItemName, and ItemType is fixed to Valve. ToJson
 * starts from the base Device JSON and appends the valve's own field.
 */
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;

namespace jalrovex.iot.spaces.items
{
    public class Valve : Device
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
        public override ItemType ItemType => ItemType.Valve;
        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();
        public override DeviceMessageEvent OnMessage { get; set; }
        public int OpenPercent { get; set; }
        public Valve(string ID) => this.ID = ID;

        #region Metodi implementati
        /// <summary>
        /// Walks Traits and Attributes to build comma-separated strings, and returns true whether
        /// each list is null, empty or filled.
        /// </summary>
        public override bool Init()
        {
            string strTraits = "";
            if (Traits != null && Traits.Count > 0)
            {
                foreach (var trait in Traits)
                {
                    strTraits += String.Format("\"{0}\",", trait.TraitType);
                }
                // This runs only after at least one trait was appended, so the string ends with a
                // comma that this cuts. For example, traits OnOff and OpenClose give
                // "OnOff","OpenClose".
                strTraits = strTraits.Substring(0, strTraits.Length - 1);
            }
            string strAttributes = "";
            if (Attributes != null && Attributes.Count > 0)
            {
                foreach (var attribute in Attributes)
                {
                    // The value is written without quotes, so an attribute named speed with value
                    // 3 yields "speed":3.
                    strAttributes += String.Format("\"{0}\":{1},", attribute.Name, attribute.Value);
                }
                strAttributes = strAttributes.Substring(0, strAttributes.Length - 1);
            }
            return true;
        }
        public override JObject ToJson()
        {
            JObject result = base.ToJson();
            result.Add("open_percent", OpenPercent);
            return result;
        }
        #endregion
        #region Converters
        #endregion
    }
}
