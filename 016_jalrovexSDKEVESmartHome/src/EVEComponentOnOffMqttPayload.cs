/*
 * JSON shape for an MQTT message holding a single on/off flag.
 */
using Newtonsoft.Json;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentOnOffMqttPayload
    {

        [JsonProperty("on")]
        public bool On { get; set; }

    }
}
