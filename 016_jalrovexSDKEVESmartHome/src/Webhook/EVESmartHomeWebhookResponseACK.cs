/*
 * Acknowledgement response for a webhook, written as JSON by hand.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalrovex.SDK.EVE.SmartHome.Webhook
{
    public class EVESmartHomeWebhookResponseACK : EVESmartHomeWebhookResponse
    {
        public EVESmartHomeWebhookResponseACKType Status { get; set; } = EVESmartHomeWebhookResponseACKType.UNKNOWN;

        public EVESmartHomeWebhookResponseType ResponseType { get; }

        /// <summary>
        /// Both enums are written by name inside quotes, e.g. a Status of UNKNOWN gives
        /// "status":"UNKNOWN". ResponseType has no setter, so it writes the value it held at
        /// construction.
        /// </summary>
        public string ToJSON()
        {
            return "{" +
                   "\"responseType\":" + "\"" + this.ResponseType.ToString() + "\"," +
                   "\"status\":" + "\"" + this.Status.ToString() + "\"" +
                   "}";
        }
    }
}
