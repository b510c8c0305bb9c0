namespace EVE.Components.EVE
{
    /// <summary>
    /// Ids of the EVE server commands syvelinLogic handles (the numbers of syvelin.EEveCommand).
    /// ID_EVE_COMMAND is the base of the command range; ID_EVE_PARAMETER_READY is the server push
    /// listing the ready parameters (BinaryData uint32[]), the first number after the commands.
    /// </summary>
    public enum ParameterID : uint
    {
        ID_EVE_COMMAND = 1010000,
        ID_PARAMETERS_UID = 1010001,
        ID_EVE_RELOAD = 1010003,
        ID_EVE_PARAMETER_UI_CONFIGURATION = 1010004,
        ID_EVE_DOWNLOADCONFIGURATION = 1010006,
        ID_CHECK_PROJECT = 1010007,
        ID_EVE_PARAMETER_VALUE = 1010018,
        ID_EVE_PARAMETER_SETTINGS = 1010023,
        ID_EVE_BROADCAST_DATA = 1010025,
        ID_EVE_SERVER_VERSION = 1010028,
        ID_EVE_PARAMETER_CUSTOM_DATA = 1010029,
        ID_EVE_LICENSE_ID = 1010032,
        ID_EVE_SERVER_NAME = 1010036,
        ID_EVE_PARAMETER_READY = 1010037
    }
}
