/*
 * Defines the shared vocabulary for spaces items: a callback signature for device messages
 * carrying the device, a topic string and raw bytes, the IItem contract that items expose, and
 * enums naming item kinds, trait kinds and the integrations a device may list as supported.
 */
using Newtonsoft.Json.Linq;


namespace jalrovex.iot.spaces
{
    public delegate void DeviceMessageEvent(Device device, string topic, byte[] message);
    public interface IItem
    {
        string ID { get; }
        ItemName Name { get; set; }
        ItemType ItemType { get; }
        bool Init();
    }

    /// <summary>
    /// Each member has an explicit integer, so adding a member does not renumber the existing ones;
    /// Unknown holds the highest value, 38.
    /// </summary>
    public enum ItemType
    {
        Light = 0,
        Blinds = 1,
        Door = 2,
        Curtain = 3,
        Gate = 4,
        Lock = 5,
        Shutter = 6,
        Switch = 7,
        Window = 8,
        Valve = 9,
        Fan = 10,
        Television = 11,
        SoundBar = 12,
        Sprinkler = 13,
        SmokeDetector = 14,
        Outlet = 15,
        Kettle = 16,
        GarageDoor = 17,
        Thermostat = 18,
        Scene = 19,
        AcUnit = 20,
        AirFreshener = 21,
        AirPurifier = 22,
        Awning = 23,
        Boiler = 24,
        Closet = 25,
        Drawer = 26,
        Heater = 27,
        Hood = 28,
        Pergola = 29,
        Refrigerator = 30,
        Shower = 31,
        Speaker = 32,
        WaterHeater = 33,
        GenericDevice = 34,
        Gateway = 35,
        Space = 36,
        Room = 37,
        Unknown = 38,
    }

    /// <summary>
    /// As with ItemType, the values are pinned explicitly, with Unknown last at 13.
    /// </summary>
    public enum TraitType
    {
        OnOff = 0,
        ColorSettings = 1,
        Brightness = 2,
        OpenClose = 3,
        Rotation = 4,
        LockUnlock = 5,
        FanSpeed = 6,
        Volume = 7,
        SensorState = 8,
        TemperatureSettings = 9,
        TemperatureControl = 10,
        StartStop = 11,
        Scene = 12,
        Unknown = 13
    }
    public enum PluginSupported
    {
        GoogleHome = 0,
        Alexa = 1,
        IFTTT = 2,
        None = 3
    }
}
