/*
 * Models a fan for Cloud IoT registration. Callers fill the properties and then call Init. Init
 * turns traits, room and attributes into a JSON config and the identity fields into metadata. It
 * passes both, with RSAPublicKey, to CloudIoTSDKBase.CreateDevice, reading the properties only at
 * that moment.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace jalrovex.Cloud.SDK.CloudIoTSDK
{
    public class CloudIoTFan : CloudIoTDevice
    {
        public override string ID { get; set; } = "";
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override string RoomName { get; set; } = "";
        public override CloudIoTItemName Name { get; set; } = new CloudIoTItemName();
        public override CloudIoTItemType ItemType { get; } = CloudIoTItemType.Fan;
        public override string RSAPublicKey { get; set; } = "";
        public override string RSAPrivateKey { get; set; } = "";
        /// <summary>
        /// Both lists start null; Init handles null and empty alike, giving [] and {} in the
        /// config.
        /// </summary>
        public override List<CloudIoTDeviceTrait> Traits { get; set; }
        public override List<CloudIoTDeviceAttribute> Attributes { get; set; }
        public override List<CloudIoTPluginSupported> PluginsSupported { get; set; } = new List<CloudIoTPluginSupported>();
        public override CloudIoTDeviceMessageEvent OnMessage { get; set; }
        public CloudIoTFan(string ID)
        {
            this.ID = ID;
        }
        public override bool Init()
        {
            string t = "";
            if (this.Traits != null && this.Traits.Count > 0)
            {
                foreach (var t1 in this.Traits)
                {
                    t += string.Format("\"{0}\",", t1.TraitType);
                }
                // Removes the comma left after the last trait: A and B build "A","B", plus a
                // trailing comma that this trims. Without the Count check, Substring would get
                // length -1 and throw.
                t = t.Substring(0, t.Length - 1);
            }

            string a = "";
            if (this.Attributes != null && this.Attributes.Count > 0)
            {
                foreach (var a1 in this.Attributes)
                {
                    // JsonValue writes text as given, so a text value needs its own quotes; a
                    // value of 5 gives "n":5, true gives "n":true and the empty default "n":"".
                    a += string.Format("\"{0}\":{1},", a1.Name, a1.JsonValue);
                }
                // Same trim for the attributes: "n":5,"m":true, keeps everything but its last
                // comma.
                a = a.Substring(0, a.Length - 1);
            }

            Google.Apis.CloudIot.v1.Data.Device device;

            // The config bytes are the UTF-8 form of
            // {"traits":[...],"roomHint":"...","attributes":{...}}, sent as Base64 text in
            // BinaryData. device_type is devices.types. followed by ItemType as text. Name.Name is
            // read, so Name must not be null. The created device is discarded and CreateDevice's
            // bool passes straight back.
            return CloudIoTSDKBase.CreateDevice(this.ID, out device,
                new Google.Apis.CloudIot.v1.Data.DeviceConfig()
                {
                    BinaryData = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"traits\":[" + t + "],\"roomHint\":\"" + this.RoomName + "\",\"attributes\":{" + a + "}}")),

                },
                new Dictionary<string, string>()
                {
                    {"device_type", string.Format("devices.types.{0}", this.ItemType)},
                    {"hw_version", this.HardwareVersion },
                    {"manufacturer", this.Manufacturer},
                    {"model", this.Model},
                    {"name", this.Name.Name},
                    {"sw_version", this.SoftwareVersion},
                },
                this.RSAPublicKey);
        }
    }
}
