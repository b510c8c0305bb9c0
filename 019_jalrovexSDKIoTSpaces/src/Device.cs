/*
 * Defines the abstract base for devices: an Item whose subclasses supply the metadata, state,
 * trait, attribute, plugin, security and message-event properties. The base class only turns these
 * into text and JSON. ToString appends collection counts to the Item text. ToJson writes a flat
 * object with snake_case keys and guards each collection separately, so one failing list does not
 * stop the others from being written.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.SDK.IoT.Spaces
{
    public abstract class Device : Item
    {
        //
        //  Abstract Defintions & Settings
        //
        #region Abstract Settings

        //
        // Device Meta Data
        //
        public abstract string HardwareVersion { get; set; } //The device's hardware version.
        public abstract string Manufacturer { get; set; }    //The name of the hardware manufacturer.
        public abstract string Model { get; set; }           //The model name of the device.
        public abstract string SoftwareVersion { get; set; } //The device's software version.

        //
        // Device State
        //
        public abstract string RoomName { get; set; }   //Room name asset assigned to this device
        public abstract bool IsOnline { get; set; }     //Representing if the device is online & reachable.

        //
        // Traits & Capabilities
        //
        public abstract List<DeviceTrait> Traits { get; set; }   
        public abstract List<DeviceAttribute> Attributes { get; set; }

        //
        // Actions & Plugins
        //
        public abstract List<PluginSupported> PluginsSupported { get; set; } //PLUGINS SUPPORTED LIST
        #endregion // Abstract Definitions


        //
        //  Security Settings
        //
        #region Security Settings
  
        public abstract DeviceSecurity SecuritySettings { get; set; }
        #endregion // Security Settings

        //
        //  Event Definitions
        //
        #region Trait Event Definitions

        public abstract DeviceMessageEvent OnMessage { get; set; }

        #endregion // Event Definitions
        #region ToString

        /// <summary>
        /// Null collections count as zero, so a device with two traits, no Attributes list and one
        /// plugin appends [TRAITS][2][ATTRIBUTES][0][PLUGINS_SUPPORTED][1].
        /// </summary>
        public override string ToString()
        {
            return base.ToString() +
                "[TRAITS][" + (Traits != null ? Traits.Count.ToString() : "0") + "]" +
                "[ATTRIBUTES][" + (Attributes != null ? Attributes.Count.ToString() : "0") + "]" +
                "[PLUGINS_SUPPORTED][" + (PluginsSupported != null ? PluginsSupported.Count.ToString() : "0") + "]";
        }

        public override JObject ToJson()
        {
            JObject Result = new JObject();
            // The first three keys match Room.ToJson, so rooms and devices share id, name and
            // item_type; SecuritySettings and OnMessage are not written here.
            Result.Add("id", ID);
            Result.Add("name", Name.ToJson());
            Result.Add("item_type", ItemType.ToString());
            Result.Add("hardware_version", HardwareVersion);
            Result.Add("manufacturer", Manufacturer);
            Result.Add("model", Model);
            Result.Add("software_version", SoftwareVersion);
            Result.Add("room_name", RoomName);
            Result.Add("is_online", IsOnline);
            // If Traits is null the foreach throws and the catch writes null. If one trait's
            // ToJson throws partway through, the partial array is dropped and the whole key also
            // becomes null.
            try
            {
                JArray TraitsArray = new JArray();
                foreach (var trait in Traits)
                    TraitsArray.Add(trait.ToJson());
                Result.Add("traits", TraitsArray);
            }
            catch
            {
                Result.Add("traits", null);
            }
            try
            {
                JArray AttributesArray = new JArray();
                foreach (var attribute in Attributes)
                    AttributesArray.Add(attribute.ToJson());
                Result.Add("attributes", AttributesArray);
            }
            catch
            {
                Result.Add("attributes", null);
            }
            try
            {
                // Plugins are serialized whole through JToken.FromObject rather than through a
                // per-item ToJson, so their JSON shape follows Newtonsoft's default handling of
                // PluginSupported.
                Result.Add("plugins_supported", JToken.FromObject(PluginsSupported));
            }
            catch
            {
                Result.Add("plugins_supported", null);
            }
            
            return Result;
        }

        #endregion //ToString
    }
}
