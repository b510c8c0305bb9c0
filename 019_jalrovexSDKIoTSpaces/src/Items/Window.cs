/*
 * Models a window as the shared device properties, with kind fixed to Window, plus an opening
 * level, an optional lock state and a password string. ToJson appends these three under
 * open_percent, is_locked and password, after the base device fields. Init walks traits and
 * attributes as the other device types do and returns true.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

using jalrovex.SDK.IoT.Spaces;

namespace jalrovex.SDK.IoT.Spaces.Items {
    public class Window : Device {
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
        } = jalrovex.SDK.IoT.Spaces.ItemType.Window;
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
        /// Defaults to 0 and has no range check.
        /// </summary>
        public int OpenPercent {
            get;
            set;
        }
        /// <summary>
        /// Null means the lock state was never set; it serialises as JSON null, which is distinct
        /// from false.
        /// </summary>
        public bool? IsLocked {
            get;
            set;
        }
        /// <summary>
        /// Written to the JSON output exactly as stored.
        /// </summary>
        public string Password {
            get;
            set;
        }


        public Window ( string ID ) {
            this.ID = ID;
        }


        /// <summary>
        /// Each trait adds its quoted TraitType followed by a comma. For example, three traits give
        /// three entries separated by two commas once the last comma is cut off.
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

            json.Add ("open_percent", OpenPercent);
            // A null IsLocked or Password becomes a JSON null value, and Add throws on any key the
            // base object already holds.
            json.Add ("is_locked", IsLocked);
            json.Add ("password", Password);

            return json;
        }
    }
}
