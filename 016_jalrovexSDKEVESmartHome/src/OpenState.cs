/*
 * Open percent and direction of a component, turned into JSON by ToJSON.
 */
using Newtonsoft.Json;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class OpenState
    {

        [JsonProperty("openPercent")]
        public int OpenPercent { get; set; } = -1;

        [JsonProperty("openDirection")]
        public OpenDirectionType OpenDirection { get; set; } = OpenDirectionType.UNKNOWN;

        /// <summary>
        /// A known direction serializes the whole object; with UNKNOWN only the percent is written
        /// by hand, e.g. OpenPercent 40 gives {"openPercent":40}.
        /// </summary>
        public string ToJSON()
        {
            if (this.OpenDirection != OpenDirectionType.UNKNOWN)
            {
                return JsonConvert.SerializeObject(this);
                
            }
            else
            {
                return "{"+ "\"openPercent\":" + this.OpenPercent.ToString() + "}";

            }
             
        }

    }
}
