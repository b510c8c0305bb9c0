/*
 * Models a log entry on the cloud API and wraps the calls that list, filter and add entries. The
 * two getters send a GET through JalriRix with the caller's token and turn the JSON array body
 * into a list via LogsFromJSON, returning null on any failure. AddLogs serializes one entry with
 * ToJSON and sends it with a PUT, succeeding only on HTTP 200.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;

namespace jalrovex.Cloud.API.Client
{
    public class LoggerAPI
    {
        [JsonProperty(PropertyName = "UUID")]
        public string UUID { get; set; }

        [JsonProperty(PropertyName = "log")]
        public string Log { get; set; }

        [JsonProperty(PropertyName = "logDateTime")]
        public DateTime LogDateTime { get; set; }

        [JsonProperty(PropertyName = "logSource")]
        public LogSource LogSource { get; set; }

        /// <summary>
        /// This property is excluded from JSON, so ToJSON never sends it and deserialized entries
        /// leave it null.
        /// </summary>
        [JsonIgnore]
        public ResponseAPI Response { get; set; }

        public static List<LoggerAPI> GetLogs(TokenAPI token)
        {
            var request = new JalriRixRequest()
            {
                ApiURL = $"logger",
                Body = "",
            };

            // Null comes back for a missing token, a null response, an empty body (which
            // GetRequest produces for every non-200 status) or JSON that fails to parse. An empty
            // list means the server returned "[]".
            if (token == null || string.IsNullOrEmpty(token.Token))
            {
                return null;
            }
            var response = JalriRix.GetRequest(request, token);
            try
            {
                if (response != null && !string.IsNullOrEmpty(response.Body))
                {
                    return LogsFromJSON(response.Body);
                }
                return null;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public static List<LoggerAPI> GetLogsBySource(TokenAPI token, LogSource source)
        {
            var request = new JalriRixRequest()
            {
                ApiURL = $"logger/getlogsbysource/{(int)source}",
                Body = "",
            };

            if (token == null || string.IsNullOrEmpty(token.Token))
            {
                return null;
            }
            var response = JalriRix.GetRequest(request, token);
            try
            {
                if (response != null && !string.IsNullOrEmpty(response.Body))
                {
                    return LogsFromJSON(response.Body);
                }
                return null;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public static bool AddLogs(TokenAPI token, LoggerAPI log)
        {
            if (log != null)
            {
                var request = new JalriRixRequest()
                {
                    ApiURL = "logger",
                    Body = log.ToJSON(),
                };
                if (token == null || string.IsNullOrEmpty(token.Token))
                {
                    return false;
                }
                // Adds an entry with PUT rather than POST. A null log or a missing token returns
                // false before any request is made.
                var response = JalriRix.PutRequest(request, token);
                return response != null && response.StatusCode == HttpStatusCode.OK;
            }
            return false;
        }

        public static LoggerAPI FromJSON(string json) => JsonConvert.DeserializeObject<LoggerAPI>(json);

        public static List<LoggerAPI> LogsFromJSON(string json) => JsonConvert.DeserializeObject<List<LoggerAPI>>(json);

        public string ToJSON() => JsonConvert.SerializeObject(this);

    }
}
