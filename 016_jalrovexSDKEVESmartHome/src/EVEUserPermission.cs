/*
 * Single permission entry, written as an object with one permission string.
 */
using Newtonsoft.Json;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEUserPermission
    {
        [JsonProperty(PropertyName = "permission")]
        public string Permission { get; set; }
    }
}
