using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVE.JSONUtils
{
    /// <summary>
    /// Position of an icon on the screen
    /// </summary>
    public class Position
    {
        public double x { get; set; }
        public double y { get; set; }
    }

    /// <summary>
    /// Ghost settings of a project component; kept as they are in the file
    /// </summary>
    public class Ghost
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> data { get; set; }
    }

    /// <summary>
    /// The application section of a project; kept as it is in the file
    /// </summary>
    public class Application
    {
        public string name { get; set; }
        public string version { get; set; }
        public string date { get; set; }
        [JsonExtensionData]
        public IDictionary<string, JToken> data { get; set; }
    }
}
