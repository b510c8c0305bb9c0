/*
 * Declares the Newtonsoft.Json contract for a smart-home component and the enums it shares with
 * the trait types. A component has a UUID, name, type, plugin list, traits, nested child
 * components and an MQTT state topic. Its methods change trait values, return MqttMessage objects,
 * and read or write states as dictionaries. All enums here except EVEShellCommandType carry
 * StringEnumConverter, so they appear in JSON as names rather than numbers.
 */
using jalrovex.SDK.EVE.MQTT;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace jalrovex.SDK.EVE.SmartHome
{
    /// <summary>
    /// Wire keys come from the JsonProperty names, so renaming a C# member does not change the
    /// JSON. Children holds the same interface type, so components can nest into a tree.
    /// </summary>
    public interface EVEComponent
    {
        #region Defining the properties

        [JsonProperty(PropertyName = "UUID")]
        string UUID { get; set; }

        [JsonProperty(PropertyName = "name")]
        EVEComponentName Name { get; set; }


        [JsonProperty(PropertyName = "componentType")]
        EVEComponentType ComponentType { get; set; }


        [JsonProperty(PropertyName = "smartHomePlugins")]
        List<EVESmartHomePluginType> SmartHomePlugins { get; set; }


        /// <summary>
        /// Only a getter is declared, so code typed as EVEComponent cannot replace the list; the
        /// AddTrait overloads are the declared way to add entries.
        /// </summary>
        [JsonProperty(PropertyName = "traits")]
        List<EVESmartHomeTrait> Traits { get; }

        [JsonProperty(PropertyName = "children")]
        List<EVEComponent> Children { get; set; }

        [JsonProperty(PropertyName = "updateStateTopic")]
        string UpdateStateTopic { get; set; }

        /// <summary>
        /// The JSON key pin2FA differs from the C# name Pin, as ackNeeded2FA does from ACKNeeded,
        /// so searches by property name will not find the wire keys.
        /// </summary>
        [JsonProperty(PropertyName = "pin2FA")]
        string Pin { get; set; }

        [JsonProperty(PropertyName = "ackNeeded2FA")]
        bool ACKNeeded { get; set; }
        #endregion

        string ToJSON();

        bool UpdateValue(string parameterID, object data);

        bool UpdateValue(EVETraitType traitType, object data);

        /// <summary>
        /// The UpdateMqtt overloads take the same arguments as UpdateValue but return an
        /// MqttMessage from the imported MQTT namespace instead of a bool.
        /// </summary>
        MqttMessage UpdateMqtt(string parameterID, object data);

        MqttMessage UpdateMqtt(EVETraitType traitType, object data);
        void UpdateTraitID(EVETraitType traitType, string newID);

        void UpdateTraitID(EVETraitType traitType, string newID, string topic);

        /// <summary>
        /// This overload finds its target by MQTT topic rather than by parameter ID or trait type,
        /// and returns an UpdateTraitInfo instead of a bool.
        /// </summary>
        UpdateTraitInfo UpdateTraitByTopic(string topic, object data);

        void AddTrait(EVETraitType traitType);

        void AddTrait(EVETraitType traitType, string ID);


        /// <summary>
        /// The overloads take a trait type alone, then with an ID, then with an ID and an MQTT
        /// topic, mirroring the two UpdateTraitID overloads.
        /// </summary>
        void AddTrait(EVETraitType traitType, string ID, string topic);


        bool ItsMe(string name);

        bool IsMyTopic(string topic);

        /// <summary>
        /// JALROVEX is the default format; GOOGLE is the other shape the states can be returned in.
        /// </summary>
        Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX);

        void SetStates(Dictionary<string, object> states);

        MqttMessage UpdateStates();
    }

    #region Enums

    /// <summary>
    /// StringEnumConverter writes each member by name, for example LIGHT as "LIGHT", so reordering
    /// members does not change the JSON.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum EVEComponentType
    {

        AC_UNIT,
        AIRFRESHENER,
        AIRPURIFIER,
        AWNING,
        BATHTUB,
        BED,
        BLENDER,
        BLINDS,
        BOILER,
        CAMERA,
        CLOSET,
        COFFEE_MAKER,
        COOKTOP,
        CURTAIN,
        DEHUMIDIFIER,
        DEHYDRATOR,
        DISHWASHER,
        DOOR,
        DRAWER,
        DRYER,
        FAN,
        FAUCET,
        FRYER,
        FIREPLACE,
        GARAGE,
        GATE,
        GRILL,
        HEATER,
        HOOD,
        HUMIDIFIER,
        KETTLE,
        LIGHT,
        LOCK,
        MOP,
        MOWER,
        MICROWAVE,
        MULTICOOKER,
        OUTLET,
        OVEN,
        PERGOLA,
        PETFEEDER,
        PRESSURECOOKER,
        RADIATOR,
        REFRIGERATOR,
        SCENE,
        SECURITYSYSTEM,
        SHUTTER,
        SHOWER,
        SOUSVIDE,
        SPRINKLER,
        STANDMIXER,
        SWITCH,
        THERMOSTAT,
        VACUUM,
        VALVE,
        WASHER,
        WATERHEATER,
        WINDOW,
        YOGURTMAKER,
        ICON,
        UNKNOWN

};

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum EVESceneUIType
    {
        LIST,
        MAP,
        CLOUD,
        UNKNOWN
    }

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum EVEServerStatusType
    {
        OK,
        ERROR,
        UNKNOWN
    }

    /// <summary>
    /// This enum has no StringEnumConverter, so Newtonsoft.Json writes it as an integer, PING as 0
    /// and UNKNOWN as 1. Inserting a member before UNKNOWN would change UNKNOWN's number in JSON.
    /// </summary>
    public enum EVEShellCommandType
    {
        PING,
        UNKNOWN
    }

    /// <summary>
    /// Names are written exactly as declared, so GoogleHome appears in JSON in mixed case, unlike
    /// the upper-case enums here.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum EVESmartHomePluginType
    {
        Alexa,
        GoogleHome,
        IFTTT
    }

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum EVESmartHomeThermostatModesType
    {
        /// <summary>
        /// With StringEnumConverter, the EnumMember values replace the member names in JSON.
        /// FAN_ONLY is written as "fan-only" and HEATCOOL as "heatcool".
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "off")]
            OFF,
        [System.Runtime.Serialization.EnumMember(Value = "heat")]
            HEAT,
        [System.Runtime.Serialization.EnumMember(Value = "cool")]
            COOL,
        [System.Runtime.Serialization.EnumMember(Value = "on")]
            ON,
        [System.Runtime.Serialization.EnumMember(Value = "heatcool")]
            HEATCOOL,
        [System.Runtime.Serialization.EnumMember(Value = "auto")]
            AUTO,
        [System.Runtime.Serialization.EnumMember(Value = "fan-only")]
            FAN_ONLY,
        [System.Runtime.Serialization.EnumMember(Value = "purifier")]
            PURIFIER,
        [System.Runtime.Serialization.EnumMember(Value = "eco")]
            ECO,
        [System.Runtime.Serialization.EnumMember(Value = "dry")]
            DRY,
        [System.Runtime.Serialization.EnumMember(Value = "unknown")]
            UNKNOWN
    }

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum EVETraitType
    {

        ARM_DISARM,
        BRIGHTNESS,
        CAMERA_STREAM,
        COLOR_SETTING,
        COLOR_SPECTRUM,
        COOK,
        DISPENSE,
        DOCK,
        FAN_SPEED,
        FILL,
        HUMIDITY_SETTINGS,
        LIGHT_EFFECTS,
        LOCATOR,
        LOCK_UNLOCK,
        MODES,
        ON_OFF,
        OPEN_CLOSE,
        REBOOT,
        ROTATION,
        RUN_CYCLE,
        SCENE,
        SOFTWARE_UPDATE,
        START_STOP,
        STATUS_REPORT,
        TEMPERATURE_CONTROL,
        TEMPERATURE_SETTING,
        TIMER,
        TOGGLES,
        UNKNOWN


    }

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum OpenDirectionType
    {
        UP,
        DOWN,
        LEFT,
        RIGHT,
        IN,
        OUT,
        UNKNOWN
    }

    #endregion

}
