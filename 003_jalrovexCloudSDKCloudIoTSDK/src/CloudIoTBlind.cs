using Google.Apis.CloudIot.v1.Data;
using System;
using System.Collections.Generic;
using System.Text;

namespace jalrovex.Cloud.SDK.CloudIoTSDK
{
    /// <summary>
    /// Device registered with the cloud registry under the Blind item type. Its members match the
    /// other device classes in this namespace; only the fixed ItemType differs.
    /// </summary>
    public class CloudIoTBlind : CloudIoTDevice
    {
        #region Device Properties

        /// <summary>
        /// Unique Item ID (Unique to the building)
        /// </summary>
        public override string ID { get; set; } = "";

        /// <summary>
        /// Hardware Version of the device
        /// </summary>
        public override string HardwareVersion { get; set; } = "";

        /// <summary>
        /// List of device traits
        /// </summary>
        public override List<CloudIoTDeviceTrait> Traits { get; set; }

        /// <summary>
        /// List of device attributes
        /// </summary>
        public override List<CloudIoTDeviceAttribute> Attributes { get; set; }

        /// <summary>
        /// Device Manufacturer, used to match common google assistant icons
        /// </summary>
        public override string Manufacturer { get; set; } = "";

        /// <summary>
        /// Device Model number
        /// </summary>
        public override string Model { get; set; } = "";

        /// <summary>
        /// Software version on the device
        /// </summary>
        public override string SoftwareVersion { get; set; } = "";

        /// <summary>
        /// Room name, if empty the item will be placed in the default room
        /// </summary>
        public override string RoomName { get; set; } = "";

        /// <summary>
        /// Device name. Init reads Name.Name for the name metadata entry, so Name must not be set
        /// to null before Init runs.
        /// </summary>
        public override CloudIoTItemName Name { get; set; } = new CloudIoTItemName();

        /// <summary>
        /// Device Type, used to match common device icons with Google Assistant (Ex: Light)
        /// </summary>
        public override CloudIoTItemType ItemType { get; } = CloudIoTItemType.Blind;

        /// <summary>
        /// RSA Public Key - Will me autmaticaly generated if not set durring the Init method
        /// </summary>
        public override string RSAPublicKey { get; set; } = "";

        /// <summary>
        /// RSA Private Key - Will me autmaticaly generated if not set durring the Init method
        /// </summary>
        public override string RSAPrivateKey { get; set; } = "";

        /// <summary>
        /// All available plugin
        /// </summary>
        public override List<CloudIoTPluginSupported> PluginsSupported { get; set; } = new List<CloudIoTPluginSupported>();


        #endregion

        #region Events

        /// <summary>
        /// Callback for when a message is received (only for non MQTT devices)
        /// </summary>
        public override CloudIoTDeviceMessageEvent OnMessage { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// CloudIoT device Constructor
        /// </summary>
        /// <param name="ID"></param>
        public CloudIoTBlind(string ID)
        {
            // Replaces the empty default. This value becomes the device id passed to CreateDevice.
            this.ID = ID;
        }

        #endregion

        /// <summary>
        /// Init function, will initial setup the device / register it with Google Cloud IoT Core
        /// </summary>
        /// <returns></returns>
        public override bool Init()
        {
            // Builds the items of the JSON traits array. Null or empty Traits leaves this empty,
            // which gives "traits":[].
            string jsonTraits = "";
            if (Traits != null && Traits.Count > 0)
            {
                foreach (CloudIoTDeviceTrait trait in Traits)
                {
                    jsonTraits += $"\"{trait.TraitType}\",";
                }
                // Drops the trailing comma. This only runs after at least one item was added, so
                // the string is never empty here. Example: traits A and B build "A","B", and trim
                // to "A","B".
                jsonTraits = jsonTraits.Substring(0, jsonTraits.Length - 1);
            }

            string jsonAttributes = "";
            if (Attributes != null && Attributes.Count > 0)
            {
                foreach (CloudIoTDeviceAttribute attribute in Attributes)
                {
                    // JsonValue writes text as given, so a text value needs its own quotes; a
                    // value of 5 gives "n":5, true gives "n":true and the empty default "n":"".
                    jsonAttributes += $"\"{attribute.Name}\":{attribute.JsonValue},";
                }
                // Same trailing comma removal as for traits. No attributes gives "attributes":{}.
                jsonAttributes = jsonAttributes.Substring(0, jsonAttributes.Length - 1);
            }
            Device deviceCreated;
            // DeviceConfig.BinaryData carries base64 text, so the JSON is encoded as UTF-8 and
            // then base64. RoomName goes in unescaped and must not hold a double quote or
            // backslash; an empty RoomName gives "roomHint":"". Example payload:
            // {"traits":["A"],"roomHint":"Kitchen","attributes":{"n":5}}. device_type is
            // devices.types. followed by the text of ItemType.
            bool returnValue = CloudIoTSDKBase.CreateDevice(ID, out deviceCreated,
                new DeviceConfig()
                {
                    BinaryData = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"traits\":[" + jsonTraits + "],\"roomHint\":\"" + RoomName + "\",\"attributes\":{" + jsonAttributes + "}}"))
                },
                new Dictionary<string, string>() {
                    { "device_type", $"devices.types.{this.ItemType}" },
                    { "hw_version", this.HardwareVersion },
                    { "manufacturer", this.Manufacturer },
                    { "model", this.Model },
                    { "name", this.Name.Name },
                    { "sw_version", this.SoftwareVersion }
                },
                RSAPublicKey
                );

            // Init adds no checks of its own; the result is whatever CreateDevice reports.
            return returnValue;
        }

    }
}
