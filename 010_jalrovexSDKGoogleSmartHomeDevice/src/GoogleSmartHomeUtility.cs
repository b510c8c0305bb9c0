using Newtonsoft.Json.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device
{
    public static class GoogleSmartHomeUtility
    {
        /// <summary>
        /// True for a missing or null token and for an empty string, array or object.
        /// </summary>
        public static bool IsNullOrEmpty(JToken token)
        {
            return token == null
                || token.Type == JTokenType.Null
                || token.Type == JTokenType.Undefined
                || (token.Type == JTokenType.String && token.ToString() == string.Empty)
                || (token.Type == JTokenType.Array && !token.HasValues)
                || (token.Type == JTokenType.Object && !token.HasValues);
        }
    }
}
