using Newtonsoft.Json;
using System.Collections.Generic;

namespace jalrovex.SDK.EVE.SmartHome
{
    /// <summary>
    /// Parte comune dei trait: topic, ID del parametro e attributi; nome e tipo sono fissi per classe.
    /// </summary>
    public abstract class EveSmartHomeTraitBase : EVESmartHomeTrait
    {
        [JsonProperty(PropertyName = "topic")]
        public string Topic { get; set; } = "";

        [JsonProperty(PropertyName = "parameterName")]
        public abstract string ParameterName { get; }

        [JsonProperty(PropertyName = "parameterID")]
        public string ParameterID { get; set; } = "";

        [JsonProperty(PropertyName = "traitType")]
        public abstract EVETraitType TraitType { get; }

        [JsonProperty(PropertyName = "attributes")]
        public Dictionary<string, object> Attributes { get; } = new Dictionary<string, object>();

        public void AddAttribute(string name, object value)
        {
            Attributes[name] = value;
        }
    }

    public class EveSmartHomeTraitOnOff : EveSmartHomeTraitBase
    {
        public override string ParameterName => "OnOff";
        public override EVETraitType TraitType => EVETraitType.ON_OFF;
    }

    public class EveSmartHomeTraitBrightness : EveSmartHomeTraitBase
    {
        public override string ParameterName => "Brightness";
        public override EVETraitType TraitType => EVETraitType.BRIGHTNESS;
    }

    public class EveSmartHomeTraitColorSpectrum : EveSmartHomeTraitBase
    {
        public override string ParameterName => "ColorSpectrum";
        public override EVETraitType TraitType => EVETraitType.COLOR_SPECTRUM;
    }

    public class EveSmartHomeTraitModes : EveSmartHomeTraitBase
    {
        public override string ParameterName => "Modes";
        public override EVETraitType TraitType => EVETraitType.MODES;
    }

    public class EveSmartHomeTraitToggles : EveSmartHomeTraitBase
    {
        public override string ParameterName => "Toggles";
        public override EVETraitType TraitType => EVETraitType.TOGGLES;
    }

    public class EveSmartHomeTraitOpenClose : EveSmartHomeTraitBase
    {
        public override string ParameterName => "OpenClose";
        public override EVETraitType TraitType => EVETraitType.OPEN_CLOSE;
    }

    public class EveSmartHomeTraitFanSpeed : EveSmartHomeTraitBase
    {
        public override string ParameterName => "FanSpeed";
        public override EVETraitType TraitType => EVETraitType.FAN_SPEED;
    }

    public class EveSmartHomeTraitTemperatureControl : EveSmartHomeTraitBase
    {
        public override string ParameterName => "TemperatureControl";
        public override EVETraitType TraitType => EVETraitType.TEMPERATURE_CONTROL;
    }

    public class EveSmartHomeTraitTemperatureSetting : EveSmartHomeTraitBase
    {
        public override string ParameterName => "TemperatureSetting";
        public override EVETraitType TraitType => EVETraitType.TEMPERATURE_SETTING;
    }

    public class EveSmartHomeTraitStartStop : EveSmartHomeTraitBase
    {
        public override string ParameterName => "StartStop";
        public override EVETraitType TraitType => EVETraitType.START_STOP;
    }

    public class EveSmartHomeTraitHumiditySettings : EveSmartHomeTraitBase
    {
        public override string ParameterName => "HumiditySettings";
        public override EVETraitType TraitType => EVETraitType.HUMIDITY_SETTINGS;
    }

    public class EveSmartHomeTraitScene : EveSmartHomeTraitBase
    {
        public override string ParameterName => "Scene";
        public override EVETraitType TraitType => EVETraitType.SCENE;
    }

    public class EveSmartHomeTraitRunCycle : EveSmartHomeTraitBase
    {
        public override string ParameterName => "RunCycle";
        public override EVETraitType TraitType => EVETraitType.RUN_CYCLE;
    }

    public class EveSmartHomeTraitLockUnlock : EveSmartHomeTraitBase
    {
        public override string ParameterName => "LockUnlock";
        public override EVETraitType TraitType => EVETraitType.LOCK_UNLOCK;
    }

    public class EveSmartHomeTraitCook : EveSmartHomeTraitBase
    {
        public override string ParameterName => "Cook";
        public override EVETraitType TraitType => EVETraitType.COOK;
    }
}
