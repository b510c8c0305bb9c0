/*
 * Defines the common shape of every item in a space: an identifier, a renamable name, a fixed kind
 * and an Init step that reports success as a bool. Alongside it sit the callback type devices use
 * to pass on a raw message with its topic, and enums naming capabilities, item kinds and supported
 * voice or automation platforms, each ending in a catch-all member.
 */
using Newtonsoft.Json.Linq;

namespace jalrovex.SDK.IoT.Spaces {
    /// <summary>
    /// The message arrives as raw bytes, and the handler must decode it according to the topic.
    /// </summary>
    public delegate void DeviceMessageEvent ( Device device, string topic, byte[] message );

    public interface IItem {
        string ID {
            get;
        }
        ItemName Name {
            get;
            set;
        }
        ItemType ItemType {
            get;
        }
        bool Init ();
    }

    public enum TraitType {
        OnOff,
        ColorSettings,
        Brightness,
        OpenClose,
        Rotation,
        LockUnlock,
        FanSpeed,
        Volume,
        SensorState,
        TemperatureSettings,
        TemperatureControl,
        StartStop,
        Scene,
        Unknown
    }
    public enum ItemType {
        Light,
        Blinds,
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
        Space,
        Room,
        Unknown
    }
    public enum PluginSupported {
        GoogleHome,
        Alexa,
        IFTTT,
        None
    }
}
