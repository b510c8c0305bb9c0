namespace jalrovex.Cloud.SDK.CloudIoTSDK
{
    public interface ICloudIoTItem
    {
        string ID { get; }
        CloudIoTItemName Name { get; set; }
        CloudIoTItemType ItemType { get; }
        bool Init();
    }

    /// <summary>
    /// Called with the device, the topic and the payload of a message the registry sends to the device.
    /// </summary>
    public delegate void CloudIoTDeviceMessageEvent(CloudIoTDevice device, string topic, byte[] message);

    /// <summary>
    /// The name is sent as the device type "devices.types.&lt;name&gt;".
    /// </summary>
    public enum CloudIoTItemType
    {
        Light,
        Blind,
        Door,
        Curtain,
        Gate,
        Lock,
        Shutter,
        Switch,
        Window,
        Valve,
        Fan,
        Television,
        SoundBar,
        Sprinkler,
        SmokeDetector,
        Outlet,
        Kettle,
        GarageDoor,
        Thermostat,
        Scene,
        AcUnit,
        AirFreshener,
        AirPurifier,
        Awning,
        Boiler,
        Closet,
        Drawer,
        Heater,
        Hood,
        Pergola,
        Refrigerator,
        Shower,
        Speaker,
        WaterHeater,
        GenericDevice,
        Gateway,
        Room
    }
}
