using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace jalrovex.SDK.Google.SmartHome.Device
{
    /// <summary>
    /// One entry of "otherDeviceIds" of a SYNC device.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GoogleSmartHomeLocalDescriptor
    {
        public string DeviceId { get; set; } = "";
    }
}
