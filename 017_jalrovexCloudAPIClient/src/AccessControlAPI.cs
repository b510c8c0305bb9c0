/*
 * Models the access-control records that the cloud API returns for one device, and fetches them.
 * GetAccessControl builds a relative path from the MAC address and passes it, with the caller's
 * token, to JalriRix.GetRequest. It then deserializes the JSON array body into a list of these
 * records, each holding access methods, schedules, a sync code and relay numbers.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace jalrovex.Cloud.API.Client
{
    public class AccessControlAPI
    {
        [JsonProperty("ID")]
        public string ID { get; set; }

        [JsonProperty("accessMethods")]
        public List<AccessMethod> AccessMethods { get; set; }

        [JsonProperty("schedules")]
        public List<Schedule> Schedules { get; set; }

        [JsonProperty("syncCode")]
        public string SyncCode { get; set; }

        /// <summary>
        /// Newtonsoft.Json reads and writes a List&lt;byte&gt; as a JSON array of numbers, unlike a
        /// byte array, which it treats as a base64 string.
        /// </summary>
        [JsonProperty("relays")]
        public List<byte> Relays { get; set; }

        public class AccessMethod
        {
            [JsonProperty("type")]
            public string Type { get; set; }

            [JsonProperty("value")]
            public string Value { get; set; }
        }

        public class Schedule
        {
            [JsonProperty("startDate")]
            public DateTimeOffset StartDate { get; set; }

            [JsonProperty("endDate")]
            public DateTimeOffset EndDate { get; set; }

            [JsonProperty("mask")]
            public string Mask { get; set; }

            [JsonProperty("ranges")]
            public string[] Ranges { get; set; }
        }

        public static List<AccessControlAPI> GetAccessControl(TokenAPI token, string macAddress)
        {
            var request = new JalriRixRequest()
            {
                ApiURL = $"accesscontrol/{macAddress}",
                Body = "",
            };

            // Every failure returns null rather than throwing: a missing token, a null response,
            // an empty body (GetRequest leaves the body empty for every non-200 status) or JSON
            // that fails to parse. A body of "[]" gives an empty list.
            if (token == null || string.IsNullOrEmpty(token.Token))
            {
                return null;
            }
            var response = JalriRix.GetRequest(request, token);
            try
            {
                if (response != null && !string.IsNullOrEmpty(response.Body))
                {
                    return JsonConvert.DeserializeObject<List<AccessControlAPI>>(response.Body);
                }
                return null;
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
