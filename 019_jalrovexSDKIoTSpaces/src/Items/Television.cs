/*
 * Describes a television as a device whose kind is fixed to Television and whose text properties
 * start empty rather than null, so a newly built instance holds no null strings. Traits,
 * attributes, security settings and the message callback have no initial value and stay null until
 * assigned. Init only walks the trait and attribute lists, and ToJson leaves all serialisation to
 * the base device.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

using jalrovex.SDK.IoT.Spaces;

namespace jalrovex.SDK.IoT.Spaces.Items {
    public class Television : Device {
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
        } = jalrovex.SDK.IoT.Spaces.ItemType.Television;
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
        /// Only the identifier is set here; all other state keeps its property default.
        /// </summary>
        public Television ( string ID ) {
            this.ID = ID;
        }


        /// <summary>
        /// Builds a quoted, comma-separated list of trait types and a name:value list of
        /// attributes, then returns true. For example, OnOff and Brightness give
        /// "OnOff","Brightness". Null or empty lists are skipped, which also stops the
        /// trailing-comma trim from running on an empty string.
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
           return base.ToJson ();
        }
    }
}
