/*
 * Reads the payload of an ADD webhook request, a devices array whose entries become components.
 * The deviceType of each entry decides whether it is parsed at all. Only LIGHT, THERMOSTAT and
 * ICON entries are added, and entries with another or a missing type are skipped.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.SDK.EVE.SmartHome.Webhook
{
    public class EVESmartHomeWebhookRequestPayloadAdd : EVESmartHomeWebhookRequestPayload
    {
        /// <summary>
        /// Get-only and created empty, so parsing fills it in place and it is never null.
        /// </summary>
        public List<EVEComponent> Devices { get; } = new List<EVEComponent>();

        /// <summary>
        /// Always returns a payload object. A null or empty string, a missing devices key or a
        /// devices value that is not an array all give an empty list.
        /// </summary>
        public static EVESmartHomeWebhookRequestPayloadAdd FromJSON(string json)
        {

            EVESmartHomeWebhookRequestPayloadAdd payload = new EVESmartHomeWebhookRequestPayloadAdd();

            if (!string.IsNullOrEmpty(json))
            {

                try
                {
                    var jObject = JObject.Parse(json);

                    if (jObject != null)
                    {

                        if (jObject.ContainsKey("devices"))
                        {
                            if(jObject["devices"] is JArray)
                            {
                                var jArray= (JArray)jObject["devices"];

                                foreach (var item in jArray)
                                {
                                    // An entry that is not a JSON object makes this cast throw.
                                    // The outer catch then ends the loop, keeping devices already
                                    // added and dropping the rest.
                                    var jItem = (JObject)item;

                                    if (jItem.ContainsKey("deviceType"))
                                    {
                                        var eveComponentType = EVEComponentUtility.ToEVEComponentType(jItem["deviceType"].ToString());

                                        switch (eveComponentType)
                                        {
                                            case EVEComponentType.LIGHT:
                                                
                                                // The as cast gives null when FromJSON returns
                                                // another type, and that null is added to the list
                                                // as it is.
                                                EVEComponentLight light = EVEComponentBase.FromJSON(jItem.ToString()) as EVEComponentLight;

                                                payload.Devices.Add(light);

                                                break;
                                            case EVEComponentType.THERMOSTAT:

                                                EVEComponentThermostat thermostat = EVEComponentBase.FromJSON(jItem.ToString()) as EVEComponentThermostat;

                                                payload.Devices.Add(thermostat);

                                                break;
                                            case EVEComponentType.ICON:

                                                EVEComponentIcon icon = EVEComponentBase.FromJSON(jItem.ToString()) as EVEComponentIcon;

                                                payload.Devices.Add(icon);

                                                break;
                                        }
                                    }

                                }

                            }
                            
                            
                        }

                    }

                }
                catch
                {
                }

            }

            return payload;

        }
    }
}
