/*
 * One entry of UserAPI.LinkedAccounts, mapped to the JSON keys type and accountID; Type serializes
 * as a number by default.
 */
using Newtonsoft.Json;
using System;

namespace jalrovex.Cloud.API.Client
{                
    public class LinkedAccountAPI
    {
        [JsonProperty(PropertyName = "type")]
        public ELinkedAccounType Type { get; set; }
        [JsonProperty(PropertyName = "accountID")]
        public string AccountID { get; set; }
    }
}
