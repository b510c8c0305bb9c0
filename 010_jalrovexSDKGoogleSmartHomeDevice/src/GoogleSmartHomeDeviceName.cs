using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;

namespace jalrovex.SDK.Google.SmartHome.Device
{
    /// <summary>
    /// The "name" object of a SYNC device.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GoogleSmartHomeDeviceName
    {
        public List<string> DefaultNames { get; set; } = new List<string>();
        public string Name { get; set; } = "";
        public List<string> Nicknames { get; set; } = new List<string>();
    }
}
