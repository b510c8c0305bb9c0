using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace jalrovex.SDK.Google.SmartHome.Device
{
    /// <summary>
    /// Google device traits; the JSON value is the SYNC name.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum GoogleSmartHomeDeviceTraitType
    {
        [EnumMember(Value = "action.devices.traits.ArmDisarm")] ArmDisarm,
        [EnumMember(Value = "action.devices.traits.Brightness")] Brightness,
        [EnumMember(Value = "action.devices.traits.CameraStream")] CameraStream,
        [EnumMember(Value = "action.devices.traits.ColorSetting")] ColorSetting,
        [EnumMember(Value = "action.devices.traits.Cook")] Cook,
        [EnumMember(Value = "action.devices.traits.Dispense")] Dispense,
        [EnumMember(Value = "action.devices.traits.Dock")] Dock,
        [EnumMember(Value = "action.devices.traits.FanSpeed")] FanSpeed,
        [EnumMember(Value = "action.devices.traits.Fill")] Fill,
        [EnumMember(Value = "action.devices.traits.HumiditySetting")] HumiditySetting,
        [EnumMember(Value = "action.devices.traits.Locator")] Locator,
        [EnumMember(Value = "action.devices.traits.LockUnlock")] LockUnlock,
        [EnumMember(Value = "action.devices.traits.Modes")] Modes,
        [EnumMember(Value = "action.devices.traits.OnOff")] OnOff,
        [EnumMember(Value = "action.devices.traits.OpenClose")] OpenClose,
        [EnumMember(Value = "action.devices.traits.Rotation")] Rotation,
        [EnumMember(Value = "action.devices.traits.RunCycle")] RunCycle,
        [EnumMember(Value = "action.devices.traits.Scene")] Scene,
        [EnumMember(Value = "action.devices.traits.StartStop")] StartStop,
        [EnumMember(Value = "action.devices.traits.StatusReport")] StatusReport,
        [EnumMember(Value = "action.devices.traits.TemperatureControl")] TemperatureControl,
        [EnumMember(Value = "action.devices.traits.TemperatureSetting")] TemperatureSetting,
        [EnumMember(Value = "action.devices.traits.Timer")] Timer,
        [EnumMember(Value = "action.devices.traits.Toggles")] Toggles
    }
}
