/*
 * MQTT payload for start/stop devices: run and pause flags plus the names of active zones.
 * ToByteArray turns it into UTF-8 JSON bytes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentStartStopMqttPayload
    {

        [JsonProperty("isRunning")]
        public bool isRunning { get; set; }

        [JsonProperty("isPaused")]
        public bool isPaused { get; set; }

        [JsonProperty("activeZones")]
        public List<String> ActiveZones { get; set; } = new List<string>();

        /// <summary>
        /// Serializes with default settings and encodes the text as UTF-8; null comes back only for
        /// an empty JSON string.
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
