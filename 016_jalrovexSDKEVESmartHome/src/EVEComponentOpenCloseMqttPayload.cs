/*
 * Carries a list of open states for an MQTT message and serializes it to UTF-8 JSON bytes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEComponentOpenCloseMqttPayload
    {

        [JsonProperty("openState")]
        public List<OpenState> OpenState { get; set; } = new List<OpenState>();

        public byte[] ToByteArray()
        {
            byte[] arrDATA = null;

            var strData= JsonConvert.SerializeObject(this);

            if (!string.IsNullOrEmpty(strData))
            {
                arrDATA = Encoding.UTF8.GetBytes(strData);
            }

            return arrDATA;
        }


    }
}
