/*
 * Models a valve as the common device properties, with kind fixed to Valve, plus an opening level
 * held as a whole number. ToJson adds that level to the base device JSON under open_percent. Init
 * walks traits and attributes the same way as the other device types and returns true.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

using jalrovex.SDK.IoT.Spaces;

namespace jalrovex.SDK.IoT.Spaces.Items {
    public class Valve : Device {
        public override string ID {
            get;
            set;
        } = "";

        public override string HardwareVersion {
            get;
            set;
        } = "";
        public override string Manufacturer {
            get;
            set;
        } = "";
        public override string Model {
            get;
            set;
        } = "";
        public override string SoftwareVersion {
            get;
            set;
        } = "";
        public override string RoomName {
            get;
            set;
        } = "";
        public override ItemName Name {
            get;
            set;
        } = new ItemName();
        public override ItemType ItemType {
            get;
        } = jalrovex.SDK.IoT.Spaces.ItemType.Valve;
        public override List<PluginSupported> PluginsSupported {
            get;
            set;
        } = new List<PluginSupported>();

        public override bool IsOnline {
            get;
            set;
        }


        public override List<DeviceTrait> Traits {
            get;
            set;
        }
        public override List<DeviceAttribute> Attributes {
            get;
            set;
        }
        public override DeviceSecurity SecuritySettings {
            get;
            set;
        }
        public override DeviceMessageEvent OnMessage {
            get;
            set;
        }

        /// <summary>
        /// A plain int that defaults to 0 and has no range check, so values outside 0 to 100 are
        /// stored and serialised as given.
        /// </summary>
        public int OpenPercent {
            get;
            set;
        }


        public Valve ( string ID ) {
            this.ID = ID;
        }


        /// <summary>
        /// Example: attributes named level with value 50 and mode with value 1 give
        /// "level":50,"mode":1. Values are inserted without quotes, as their string form.
        /// </summary>
        public override bool Init () {
            string traits = "";
            if ( Traits != null && Traits.Count > 0 ) {
                foreach ( DeviceTrait trait in Traits ) {
                    traits += $"\"{trait.TraitType}\",";
                }

                traits = traits.Substring ( 0, traits.Length - 1 );
            }

            string attributes = "";
            if ( Attributes != null && Attributes.Count > 0 ) {
                foreach ( DeviceAttribute attribute in Attributes ) {
                    attributes += $"\"{attribute.Name}\":{attribute.Value},";
                }

                attributes = attributes.Substring ( 0, attributes.Length - 1 );
            }

            return true;
        }
        public override JObject ToJson () {
            JObject json = base.ToJson ();

            // Unlike the thermostat readings, this is an int and can never be null, so a valve
            // that was never set reports 0.
            json.Add ("open_percent", OpenPercent);

            return json;
        }
    }
}
