/*
 * Holds a scene's components; this list starts null, unlike the pre-created lists in EVEProject.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEScene
    {
        [JsonProperty(PropertyName = "components")]
        public List<EVEComponent> Components { get; set; }
    }
}
