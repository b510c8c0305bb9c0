/*
 * Scene UI types that Newtonsoft reads and writes by name, not by number.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace jalrovex.Cloud.API.Client
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EVESceneUIType
    {
        LIST,MAP,CLOUD, UNKNOWN
    }
}
