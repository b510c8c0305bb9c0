/*
 * Start/stop state whose ToJSON writes isRunning, isPaused and activeZones with default settings.
 * The zone list starts empty, so it is written as [] rather than null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class StartStopState
    {
        [JsonProperty("isRunning")]
        public bool ISRunning { get; set; }

        [JsonProperty("isPaused")]
        public bool ISPaused { get; set; }

        [JsonProperty("activeZones")]
        public List<String> ActiveZones { get; set; } = new List<String>();

        public string ToJSON()
        {
            return JsonConvert.SerializeObject(this);
        }


    }
}
