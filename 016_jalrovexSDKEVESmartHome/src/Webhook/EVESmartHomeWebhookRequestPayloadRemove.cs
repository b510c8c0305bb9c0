/*
 * Reads the payload of a REMOVE webhook request, which holds a single device object. The device is
 * parsed only when its deviceType maps to LIGHT, THERMOSTAT or ICON, and otherwise Device stays
 * null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalrovex.SDK.EVE.SmartHome.Webhook
{
    public class EVESmartHomeWebhookRequestPayloadRemove : EVESmartHomeWebhookRequestPayload
    {
        public EVEComponent Device { get; internal set; }

        /// <summary>
        /// Always returns a payload object; malformed JSON is caught and leaves Device null.
        /// </summary>
        public static EVESmartHomeWebhookRequestPayloadRemove FromJSON(string json)
        {

            EVESmartHomeWebhookRequestPayloadRemove payload = new EVESmartHomeWebhookRequestPayloadRemove();

            if (!string.IsNullOrEmpty(json))
            {

                try
                {
                    var jObject = JObject.Parse(json);

                    if (jObject != null)
                    {

                        if (jObject.ContainsKey("device"))
                        {
                            // A device given as an array or a plain value is ignored rather than
                            // cast.
                            if (jObject["device"] is JObject)
                            {
                                var jDevice = (JObject)jObject["device"];

                                if (jDevice.ContainsKey("deviceType"))
                                {
                                    // Only the deviceType text is mapped here. The whole device
                                    // object, deviceType included, then goes to
                                    // EVEComponentBase.FromJSON.
                                    var eveComponentType = EVEComponentUtility.ToEVEComponentType(jDevice["deviceType"].ToString());

                                    switch (eveComponentType)
                                    {
                                        case EVEComponentType.LIGHT:

                                            // If FromJSON returns another component type, the as
                                            // cast gives null, so Device ends up null.
                                            EVEComponentLight light = EVEComponentBase.FromJSON(jDevice.ToString()) as EVEComponentLight;

                                            payload.Device = light;

                                            break;
                                        case EVEComponentType.THERMOSTAT:

                                            EVEComponentThermostat thermostat = EVEComponentBase.FromJSON(jDevice.ToString()) as EVEComponentThermostat;

                                            payload.Device = thermostat;

                                            break;
                                        case EVEComponentType.ICON:

                                            EVEComponentIcon icon = EVEComponentBase.FromJSON(jDevice.ToString()) as EVEComponentIcon;

                                            payload.Device = icon;

                                            break;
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
