/*
 * Models a thermostat as the shared device properties, with kind fixed to Thermostat, plus a
 * measured temperature, a setpoint and an active mode, all unset by default. ToJson extends the
 * base device JSON with those three readings under snake_case keys: whatever base.ToJson produces
 * comes first and the thermostat fields are appended. Init walks traits and attributes as the
 * other devices do and reports success.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

using jalrovex.SDK.IoT.Spaces;

namespace jalrovex.SDK.IoT.Spaces.Items {
    public class Thermostat : Device {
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
        } = jalrovex.SDK.IoT.Spaces.ItemType.Thermostat;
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
        /// Nullable, so an unknown reading stays distinct from zero; a null value is written to
        /// JSON as null.
        /// </summary>
        public double? Temperature {
            get;
            set;
        }
        public double? Setpoint {
            get;
            set;
        }
        public string ActiveMode {
            get;
            set;
        }


        public Thermostat ( string ID ) {
            this.ID = ID;
        }


        /// <summary>
        /// The trailing comma is trimmed with Substring only inside the non-empty branch; with a
        /// null or empty list the string stays empty and nothing is trimmed.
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

            // JObject.Add throws if the key is already present, so these names must not clash with
            // any key base.ToJson writes.
            json.Add ("temperature", Temperature);
            json.Add ("setpoint", Setpoint);
            json.Add ("active_mode", ActiveMode);

            return json;
        }
    }
}
