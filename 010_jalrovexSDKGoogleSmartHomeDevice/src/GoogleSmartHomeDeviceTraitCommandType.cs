using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace jalrovex.SDK.Google.SmartHome.Device
{
    /// <summary>
    /// Google EXECUTE commands; the JSON value is the command name.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum GoogleSmartHomeDeviceTraitCommandType
    {
        [EnumMember(Value = "action.devices.commands.BrightnessAbsolute")] BrightnessAbsolute,
        [EnumMember(Value = "action.devices.commands.ColorAbsolute")] ColorAbsolute,
        [EnumMember(Value = "action.devices.commands.OnOff")] OnOff
    }
}
