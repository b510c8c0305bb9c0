/*
 * Thermostat state with nullable readings and a mode, turned into JSON by ToJSON.
 */
using Newtonsoft.Json;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class TemperatureSettingsState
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

        /// <summary>
        /// Defaults to AUTO, unlike the UNKNOWN default in the matching MQTT payload.
        /// </summary>
        [JsonProperty("thermostatMode")]
        public EVESmartHomeThermostatModesType ThermostatMode { get; set; } = EVESmartHomeThermostatModesType.AUTO;

        /// <summary>
        /// Ignoring nulls leaves unset readings out instead of writing null. Example: a state with
        /// only a setpoint of 21 gives just thermostatTemperatureSetpoint 21 and thermostatMode.
        /// </summary>
        public string ToJSON()
        {
            var serializeOptions = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            return JsonConvert.SerializeObject(this, serializeOptions);
        }


    }
}
