/*
 * Shell command for a server, made of a command type, a text value and a UTC timestamp.
 */
using Newtonsoft.Json;
using System;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEShellCommand
    {
        /// <summary>
        /// StringEnumConverter writes the command by enum name, e.g. "UNKNOWN", not as a number.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [JsonProperty(PropertyName = "command")]
        public EVEShellCommandType Command { get; set; } = EVEShellCommandType.UNKNOWN;

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; } = "";

        /// <summary>
        /// Get-only and set when the object is constructed, so it records creation time.
        /// </summary>
        [JsonProperty(PropertyName = "timestamp")]
        public DateTime Timestamp { get; } = DateTime.UtcNow;
    }
}
