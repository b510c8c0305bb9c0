/*
 * Lists webhook request kinds, which StringEnumConverter writes to JSON by name.
 */
namespace jalrovex.SDK.EVE.SmartHome.Webhook
{
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum EVESmartHomeRequestType
    {
        ADD,
        REMOVE,
        UPDATE,
        UNKNOWN
    }
}
