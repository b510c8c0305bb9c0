/*
 * Parses a smart home webhook request from JSON into a timestamp, a request type and a
 * type-specific payload. The request type is read first and then picks the payload class that
 * parses the payload object, whatever the key order in the JSON. A parse failure is swallowed,
 * leaving any field not yet set at its default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace jalrovex.SDK.EVE.SmartHome.Webhook
{
    public class EVESmartHomeWebhookRequest
    {
        /// <summary>
        /// Null when the timestamp key is missing or its text cannot be read as a date.
        /// </summary>
        public DateTime? TimeStamp { get; internal set; }

        public EVESmartHomeRequestType RequestType { get; internal set; } = EVESmartHomeRequestType.UNKNOWN; 

        public EVESmartHomeWebhookRequestPayload Payload { get; internal set; }


        /// <summary>
        /// Always returns a request object. A null or empty string gives one with no timestamp, the
        /// UNKNOWN type and no payload.
        /// </summary>
        public static EVESmartHomeWebhookRequest FromJSON(string json)
        {
            var request = new EVESmartHomeWebhookRequest();

            if (!string.IsNullOrEmpty(json))
            {

                try
                {
                    var jObject = JObject.Parse(json);

                    if (jObject != null)
                    {
                       
                        if (jObject.ContainsKey("timestamp"))
                        {
                            DateTime timestamp;

                            // DateTime.TryParse follows the current culture's date formats, and
                            // text it cannot read leaves TimeStamp null.
                            if (DateTime.TryParse(jObject["timestamp"].ToString(), out timestamp))
                            {
                                request.TimeStamp = timestamp;
                            }
                        }


                        if (jObject.ContainsKey("requestType"))
                        {
                            // Matching is case-sensitive: "ADD" selects ADD but "add" falls
                            // through to UNKNOWN.
                            switch (jObject["requestType"].ToString())
                            {
                                case "ADD":
                                    request.RequestType = EVESmartHomeRequestType.ADD;
                                    break;
                                case "REMOVE":
                                    request.RequestType = EVESmartHomeRequestType.REMOVE;
                                    break;
                                case "UPDATE":
                                    request.RequestType = EVESmartHomeRequestType.UPDATE;
                                    break;
                                default:
                                    request.RequestType = EVESmartHomeRequestType.UNKNOWN;
                                    break;
                            }
                        }


                        if (jObject.ContainsKey("payload"))
                        {
                            // UNKNOWN matches no case, so Payload stays null even when a payload
                            // key is present.
                            switch (request.RequestType)
                            {
                                case EVESmartHomeRequestType.ADD:

                                    request.Payload = EVESmartHomeWebhookRequestPayloadAdd.FromJSON(jObject["payload"].ToString());

                                    break;

                                case EVESmartHomeRequestType.REMOVE:

                                    request.Payload = EVESmartHomeWebhookRequestPayloadRemove.FromJSON(jObject["payload"].ToString());

                                    break;

                                case EVESmartHomeRequestType.UPDATE:

                                    request.Payload = EVESmartHomeWebhookRequestPayloadUpdate.FromJSON(jObject["payload"].ToString());

                                    break;
                                       

                            }
                        }

                    }

                }
                catch
                {
                }

            }

            return request;

        }
    }


}
