/*
 * Fan speed state whose ToJSON gives an object with currentFanSpeedSetting, written as null when
 * unset.
 */
using Newtonsoft.Json;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class FanSpeedState
    {

        [JsonProperty("currentFanSpeedSetting")]
        public string CurrentFanSpeedSetting { get; set; }


        public string ToJSON()
        {
            return JsonConvert.SerializeObject(this);
        }



    }
}
