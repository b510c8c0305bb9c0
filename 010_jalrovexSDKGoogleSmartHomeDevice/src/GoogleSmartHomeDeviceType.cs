using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace jalrovex.SDK.Google.SmartHome.Device
{
    /// <summary>
    /// Google device types; the JSON value is the SYNC name.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum GoogleSmartHomeDeviceType
    {
        [EnumMember(Value = "action.devices.types.AC_UNIT")] AC_UNIT,
        [EnumMember(Value = "action.devices.types.AIRFRESHENER")] AIRFRESHENER,
        [EnumMember(Value = "action.devices.types.AIRPURIFIER")] AIRPURIFIER,
        [EnumMember(Value = "action.devices.types.AWNING")] AWNING,
        [EnumMember(Value = "action.devices.types.BATHTUB")] BATHTUB,
        [EnumMember(Value = "action.devices.types.BED")] BED,
        [EnumMember(Value = "action.devices.types.BLENDER")] BLENDER,
        [EnumMember(Value = "action.devices.types.BLINDS")] BLINDS,
        [EnumMember(Value = "action.devices.types.BOILER")] BOILER,
        [EnumMember(Value = "action.devices.types.CAMERA")] CAMERA,
        [EnumMember(Value = "action.devices.types.CLOSET")] CLOSET,
        [EnumMember(Value = "action.devices.types.COFFEE_MAKER")] COFFEE_MAKER,
        [EnumMember(Value = "action.devices.types.COOKTOP")] COOKTOP,
        [EnumMember(Value = "action.devices.types.CURTAIN")] CURTAIN,
        [EnumMember(Value = "action.devices.types.DEHUMIDIFIER")] DEHUMIDIFIER,
        [EnumMember(Value = "action.devices.types.DEHYDRATOR")] DEHYDRATOR,
        [EnumMember(Value = "action.devices.types.DISHWASHER")] DISHWASHER,
        [EnumMember(Value = "action.devices.types.DOOR")] DOOR,
        [EnumMember(Value = "action.devices.types.DRAWER")] DRAWER,
        [EnumMember(Value = "action.devices.types.DRYER")] DRYER,
        [EnumMember(Value = "action.devices.types.FAN")] FAN,
        [EnumMember(Value = "action.devices.types.FAUCET")] FAUCET,
        [EnumMember(Value = "action.devices.types.FIREPLACE")] FIREPLACE,
        [EnumMember(Value = "action.devices.types.FRYER")] FRYER,
        [EnumMember(Value = "action.devices.types.GARAGE")] GARAGE,
        [EnumMember(Value = "action.devices.types.GATE")] GATE,
        [EnumMember(Value = "action.devices.types.GRILL")] GRILL,
        [EnumMember(Value = "action.devices.types.HEATER")] HEATER,
        [EnumMember(Value = "action.devices.types.HOOD")] HOOD,
        [EnumMember(Value = "action.devices.types.HUMIDIFIER")] HUMIDIFIER,
        [EnumMember(Value = "action.devices.types.KETTLE")] KETTLE,
        [EnumMember(Value = "action.devices.types.LIGHT")] LIGHT,
        [EnumMember(Value = "action.devices.types.LOCK")] LOCK,
        [EnumMember(Value = "action.devices.types.MICROWAVE")] MICROWAVE,
        [EnumMember(Value = "action.devices.types.MOP")] MOP,
        [EnumMember(Value = "action.devices.types.MOWER")] MOWER,
        [EnumMember(Value = "action.devices.types.MULTICOOKER")] MULTICOOKER,
        [EnumMember(Value = "action.devices.types.OUTLET")] OUTLET,
        [EnumMember(Value = "action.devices.types.OVEN")] OVEN,
        [EnumMember(Value = "action.devices.types.PERGOLA")] PERGOLA,
        [EnumMember(Value = "action.devices.types.PETFEEDER")] PETFEEDER,
        [EnumMember(Value = "action.devices.types.PRESSURECOOKER")] PRESSURECOOKER,
        [EnumMember(Value = "action.devices.types.RADIATOR")] RADIATOR,
        [EnumMember(Value = "action.devices.types.REFRIGERATOR")] REFRIGERATOR,
        [EnumMember(Value = "action.devices.types.SCENE")] SCENE,
        [EnumMember(Value = "action.devices.types.SECURITYSYSTEM")] SECURITYSYSTEM,
        [EnumMember(Value = "action.devices.types.SHOWER")] SHOWER,
        [EnumMember(Value = "action.devices.types.SHUTTER")] SHUTTER,
        [EnumMember(Value = "action.devices.types.SOUSVIDE")] SOUSVIDE,
        [EnumMember(Value = "action.devices.types.SPRINKLER")] SPRINKLER,
        [EnumMember(Value = "action.devices.types.STANDMIXER")] STANDMIXER,
        [EnumMember(Value = "action.devices.types.SWITCH")] SWITCH,
        [EnumMember(Value = "action.devices.types.THERMOSTAT")] THERMOSTAT,
        [EnumMember(Value = "action.devices.types.VACUUM")] VACUUM,
        [EnumMember(Value = "action.devices.types.VALVE")] VALVE,
        [EnumMember(Value = "action.devices.types.WASHER")] WASHER
    }
}
