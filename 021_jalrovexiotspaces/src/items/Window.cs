/*
 * Models a window as a Device that also carries an open percentage, an optional lock state and a
 * password string. ItemType is fixed to Window and descriptive strings start empty. ToJson takes
 * the base Device JSON and appends these three fields, so consumers get one object with both the
 * shared and the window-specific values.
 */
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;

namespace jalrovex.iot.spaces.items
{
    public class Window:Device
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
        public override ItemType ItemType => ItemType.Window;
        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();
        public override DeviceMessageEvent OnMessage { get; set; }
        public int OpenPercent { get; set; }
        /// <summary>
        /// Null means the lock state is not known; ToJson then writes is_locked as a JSON null
        /// rather than false.
        /// </summary>
        public bool? IsLocked { get; set; }
        public string Password { get; set; }
        public Window(string ID) => this.ID = ID;

        #region Metodi implementati
        public override bool Init()
        {
            string strTraits = "";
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
        public override JObject ToJson()
        {
            JObject result = base.ToJson();
            // JObject.Add throws if the key already exists, so these names must stay distinct from
            // any key the base JSON writes.
            result.Add("open_percent", OpenPercent);
            result.Add("is_locked", IsLocked);
            // An unset Password is written as a null value, not omitted.
            result.Add("password", Password);
            return result;
        }
        #endregion
        #region Converters
        #endregion
    }
}
