/*
 * Models a water heater as a device with kind fixed to WaterHeater and no properties of its own
 * beyond the shared device set. Its ToJson returns the base device JSON unchanged, and Init walks
 * traits and attributes like the other device types before returning true. String properties start
 * empty and the supported-plugin list starts as an empty list, while traits, attributes, security
 * settings and the message callback start null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

using jalrovex.SDK.IoT.Spaces;

namespace jalrovex.SDK.IoT.Spaces.Items {
    public class WaterHeater : Device {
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
        } = jalrovex.SDK.IoT.Spaces.ItemType.WaterHeater;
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
        /// <summary>
        /// Null until a handler is assigned; invoking it while null throws NullReferenceException.
        /// </summary>
        public override DeviceMessageEvent OnMessage {
            get;
            set;
        }


        public WaterHeater ( string ID ) {
            this.ID = ID;
        }


        /// <summary>
        /// Both lists are checked for null before counting, because neither property has an initial
        /// value.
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
        /// <summary>
        /// No water-heater-specific keys are added, so the output is exactly what the base device
        /// ToJson builds.
        /// </summary>
        public override JObject ToJson () {
            JObject json = base.ToJson ();

            return json;
        }
    }
}
