/*
 * JSON shape for an MQTT message that carries a fan's current speed setting as text.
 */
using Newtonsoft.Json;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentFanSpeedMqttPayload
    {

        [JsonProperty("currentFanSpeedSetting")]
        public string CurrentFanSpeedSetting { get; set; }

     
    }
}
