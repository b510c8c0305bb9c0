using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;

namespace jalrovex.SDK.Google.SmartHome.Device
{
    /// <summary>
    /// Base of every device description. The JSON names are camelCase, as Google's SYNC device object wants them;
    /// each device class hides these members with its own. OtherDeviceIds, RoomHint, Pin and ACKNeeded are
    /// ignored here, so a class that marks its own JsonIgnore leaves them out and the others write their own values.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GoogleSmartHomeDevice
    {
        public string ID { get; set; } = "";
        [JsonIgnore]
        public List<GoogleSmartHomeLocalDescriptor> OtherDeviceIds { get; set; } = new List<GoogleSmartHomeLocalDescriptor>();
        [JsonIgnore]
        public string RoomHint { get; set; } = "";
        [JsonIgnore]
        public string Pin { get; set; } = "";
        [JsonIgnore]
        public bool ACKNeeded { get; set; } = false;
        public GoogleSmartHomeDeviceType Type { get; }
        public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();
        public List<GoogleSmartHomeDeviceTraitType> Traits { get; internal set; } = new List<GoogleSmartHomeDeviceTraitType>();
        public bool WillReportState { get; } = true;
        public bool IsOnline { get; } = true;
        public List<object> Attributes { get; internal set; } = new List<object>();
    }
}
