/*
 * Abstract base shared by the device classes. It fixes the identity, key, trait, attribute and
 * plugin properties each one carries, plus the Init step that registers it, so callers can hold
 * any device as this type and call Init without knowing its kind.
 */
using System.Collections.Generic;

namespace jalrovex.Cloud.SDK.CloudIoTSDK
{
    public abstract class CloudIoTDevice
    {
        public abstract string ID { get; set; }
        public abstract string HardwareVersion { get; set; }
        public abstract string Manufacturer { get; set; }
        public abstract string Model { get; set; }
        public abstract string SoftwareVersion { get; set; }
        public abstract string RoomName { get; set; }
        public abstract CloudIoTItemName Name { get; set; }
        /// <summary>
        /// Getter only, so each subclass fixes its own kind.
        /// </summary>
        public abstract CloudIoTItemType ItemType { get; }
        public abstract string RSAPublicKey { get; set; }
        public abstract string RSAPrivateKey { get; set; }
        public abstract List<CloudIoTDeviceTrait> Traits { get; set; }
        public abstract List<CloudIoTDeviceAttribute> Attributes { get; set; }
        public abstract List<CloudIoTPluginSupported> PluginsSupported { get; set; }
        public abstract CloudIoTDeviceMessageEvent OnMessage { get; set; }

        public abstract bool Init();
    }
}
