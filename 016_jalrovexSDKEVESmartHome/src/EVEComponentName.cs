using Newtonsoft.Json;
using System.Collections.Generic;

namespace jalrovex.SDK.EVE.SmartHome
{
    /// <summary>
    /// Nome di un componente: nome principale, nomi predefiniti e soprannomi.
    /// </summary>
    public class EVEComponentName
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; } = "";

        [JsonProperty(PropertyName = "defaultNames")]
        public List<string> DefaultNames { get; set; } = new List<string>();

        [JsonProperty(PropertyName = "nicknames")]
        public List<string> Nicknames { get; set; } = new List<string>();

        public static EVEComponentName FromJSON(string json) => JsonConvert.DeserializeObject<EVEComponentName>(json);

        public string ToJSON() => JsonConvert.SerializeObject(this);
    }
}
