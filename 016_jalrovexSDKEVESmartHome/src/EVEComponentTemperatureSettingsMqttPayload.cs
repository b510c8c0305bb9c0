/*
 * MQTT payload for thermostat readings and settings, turned into UTF-8 JSON bytes by ToByteArray.
 * Every numeric field is nullable, and ToByteArray uses default serializer settings, so unset
 * readings appear as null in the output instead of being left out.
 */
using Newtonsoft.Json;
using System.Text;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentTemperatureSettingsMqttPayload
    {

        [JsonProperty("thermostatTemperatureSetpoint")]
        public float? ThermostatTemperatureSetpoint { get; set; }

        [JsonProperty("thermostatTemperatureAmbient")]
        public float? ThermostatTemperatureAmbient { get; set; }

        [JsonProperty("thermostatTemperatureSetpointHigh")]
        public float? ThermostatTemperatureSetpointHigh { get; set; }

        [JsonProperty("thermostatTemperatureSetpointLow")]
        public float? ThermostatTemperatureSetpointLow { get; set; }

        [JsonProperty("thermostatHumidityAmbient")]
        public float? ThermostatHumidityAmbient { get; set; }

        [JsonProperty("thermostatMode")]
        public EVESmartHomeThermostatModesType ThermostatMode { get; set; } = EVESmartHomeThermostatModesType.UNKNOWN;

        /// <summary>
        /// Returns the UTF-8 bytes of the JSON text, or null when that text is empty.
        /// </summary>
        public byte[] ToByteArray()
        {
            byte[] arrDATA = null;

            var strData = JsonConvert.SerializeObject(this);

            if (!string.IsNullOrEmpty(strData))
            {
                arrDATA = Encoding.UTF8.GetBytes(strData);
            }

            return arrDATA;
        }


    }
}
