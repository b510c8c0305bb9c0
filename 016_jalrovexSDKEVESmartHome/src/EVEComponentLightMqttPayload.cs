/*
 * Holds a light's MQTT state and turns it into UTF-8 JSON bytes. Brightness and power are nullable
 * so that a message can leave them unset. Default serializer settings still write unset values as
 * null.
 */
using Newtonsoft.Json;
using System.Text;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentLightMqttPayload
    {
        [JsonProperty(PropertyName = "brightnessValue")]
        public float? BrightnessValue { get; set; }

        [JsonProperty(PropertyName = "powerValue")]
        public bool? PowerValue { get; set; }

        [JsonProperty(PropertyName = "colorValue")]
        public Color ColorValue { get; set; }

        /// <summary>
        /// Returns the UTF-8 bytes of the JSON text, or null only when serialization gives an empty
        /// string.
        /// </summary>
        public byte[] ToByteArray()
        {
            byte[] arrDATA = null;

            var strData = JsonConvert.SerializeObject(this);

            if (!string.IsNullOrEmpty(strData))
            {
                arrDATA = Encoding.UTF8.GetBytes(strData);
            }

            return arrDATA;
        }


    }
}
