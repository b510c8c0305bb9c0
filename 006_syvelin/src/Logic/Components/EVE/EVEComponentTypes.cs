namespace Logic.Components.EVE
{
    /// <summary>
    /// Kind of an EVE parameter component (EVEParameter.EVEComponentType) and the kinds plug-ins
    /// compare it with.
    /// </summary>
    public enum EVEComponentTypes
    {
        BASE_CHAN,
        BASE_CONTACT,
        BASE_INFO,
        BASE_SLIDER,
        BASE_TRIGGER,
        BASE_TRIGGER_RELEASE,
        BASE_TUNER,
        Boolean,
        Button,
        COMBOBOX,
        EVEAlert,
        EVEByte,
        EVEColor,
        EVEEnumerator,
        EVEHDScene,
        EVEInfo,
        EVERelay,
        EVEShutter,
        EVESlider,
        EVESwitch,
        EVESwitchRelease,
        EVEThermo,
        EVEThermoChronoWeek,
        EVETuner,
        EVEVRScene,
        Led,
        Number,
        PARAMETER_DEFINITION,
        PROCEDURE,
        Rule,
        SCENARIOSELECTOR,
        SELECT,
        Text,
        bool_param,
        btn_param,
        numberBox,
        // The kinds the voice (Alexa) and chat (Bot) plug-ins name, in their order light, dimmer,
        // logic, thermostat, cover, switch, display, pixel (Alexa) and enable, dim, heater, cooler,
        // light, scenario, shutter, generic (Bot): aliases of the EVE parameter kinds they act on.
        Light = EVESwitch, PushButton = EVESwitch, ENABLE = EVESwitch, TYPE_FLOAT = EVESwitch,
        Dimmer = EVESlider, Slider = EVESlider, DIM = EVESlider, TYPE_INT = EVESlider,
        Logic = EVETuner, CustomSignal = EVETuner, HEATER = EVETuner, TYPE_BOOLEAN = EVETuner,
        Thermostat = EVEThermo, CustomText = EVEThermo, COOLER = EVEThermo, TYPE_SETPOINT = EVEThermo,
        Cover = EVESwitchRelease, RadioButton = EVESwitchRelease, LIGHT = EVESwitchRelease, TYPE_COMMAND = EVESwitchRelease,
        Switch = EVEVRScene, DropDownBox = EVEVRScene, SCENARIO = EVEVRScene, TYPE_LOGIC_INPUT = EVEVRScene,
        Display = EVEShutter, ListBox = EVEShutter, SHUTTER = EVEShutter, TYPE_TEXT = EVEShutter,
        Pixel = EVEColor, Colour = EVEColor, GENERIC = EVEColor, TYPE_COLOR = EVEColor,
    }
}
