using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.Cloud.API.Client
{
    /// <summary>
    /// A controller as the cloud API stores it; the components are kept as plain JSON objects.
    /// </summary>
    public class ServerAPI
    {
        [JsonProperty(PropertyName = "UUID")]
        public string UUID { get; set; } = "";

        [JsonProperty(PropertyName = "licenseID")]
        public string LicenseID { get; set; } = "";

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; } = "";

        [JsonProperty(PropertyName = "firmwareVersion")]
        public string FirmwareVersion { get; set; } = "";

        [JsonProperty(PropertyName = "logicVersion")]
        public string LogicVersion { get; set; }

        [JsonProperty(PropertyName = "eveProject")]
        public ProjectAPI EVEProject { get; set; }

        [JsonProperty(PropertyName = "googleEnabled")]
        public bool GoogleEnabled { get; set; }

        [JsonProperty(PropertyName = "alexaEnabled")]
        public bool AlexaEnabled { get; set; }

        [JsonProperty(PropertyName = "iftttEnabled")]
        public bool IFTTTEnabled { get; set; }

        public class ProjectAPI
        {
            [JsonProperty(PropertyName = "components")]
            public List<JObject> Components { get; set; } = new List<JObject>();
        }
    }
}
