// Stand-in for Google.Apis.CloudIot.v1.Data (the package and the Cloud IoT service are retired):
// the registry's device and device-config resources, with their REST JSON names, as 003 uses them.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Google.Apis.CloudIot.v1.Data
{
    public class Device
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("numId")]
        public ulong? NumId { get; set; }

        [JsonProperty("config")]
        public DeviceConfig Config { get; set; }

        [JsonProperty("metadata")]
        public IDictionary<string, string> Metadata { get; set; }
    }

    public class DeviceConfig
    {
        /// <summary>The configuration data, base64.</summary>
        [JsonProperty("binaryData")]
        public string BinaryData { get; set; }

        [JsonProperty("version")]
        public long? Version { get; set; }
    }
}
