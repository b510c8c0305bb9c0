using Newtonsoft.Json;
using System;
using System.Net;

namespace jalrovex.Cloud.API.Client
{
    public class TokenAPI
    {
        [JsonProperty(PropertyName = "token")]
        public string Token { get; set; }

        [JsonProperty(PropertyName = "validTo")]
        public DateTime ValidTo { get; set; }

        /// <summary>
        /// Logs in with user and password (JalriRix.GetJWTToken). Returns null when the server refuses.
        /// </summary>
        public static TokenAPI GetToken(string username, string password)
        {
            var response = JalriRix.GetJWTToken(username, password);
            try
            {
                if (response != null && response.StatusCode == HttpStatusCode.OK && !string.IsNullOrEmpty(response.Body))
                {
                    return FromJSON(response.Body);
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static TokenAPI FromJSON(string json) => JsonConvert.DeserializeObject<TokenAPI>(json);

        public string ToJSON() => JsonConvert.SerializeObject(this);
    }
}
