/*
 * Slider parameters deserialized from JSON keys such as "knx/write-address" and
 * "knx/feedback-address". The datapoint type is fixed at 5.002 whatever value is passed, and
 * reading uses the feedback address while writing uses the write address. ToJson describes both
 * group addresses as two entries, a write entry ("W") and then a read entry ("R"). Both carry the
 * base class's KnxReadInit flag, a fixed validity of 3000 and the same dpt id, and are added even
 * when an address is null or empty.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using xLogicKnx.Datapoints;

namespace xLogicKnx.Knx2Parameters
{
    public class KnxProprietiesSlider : KnxProprietiesBase
    {
        [JsonProperty("knx/write-address")]
        public string KnxWriteAddress { get; set; }

        [JsonProperty("knx/feedback-address")]
        public string KnxFeedbackAddress { get; set; }

        [JsonProperty("knx/range")]
        public int KnxRange { get; set; }

        [JsonProperty("knx/min_value_knx")]
        public string KnxMinValueKnx { get; set; }

        [JsonProperty("knx/max_value_knx")]
        public string KnxMaxValueKnx { get; set; }


        public override string GetDpt(object value = null)
        {
            // Passed to DptFactory.Get, "5.002" gives plain xDpt5, because only the main number is
            // looked at.
            return "5.002";
        }

        public override string GetReadAddress(object value = null)
        {
            return KnxFeedbackAddress;
        }

        public override string GetWriteAddress(object value = null)
        {
            return KnxWriteAddress;
        }

        public override List<JObject> ToJson()
        {
            List<JObject> l = new List<JObject>();

            // The write entry always comes first in the list, followed by the read entry.
            l.Add(new JObject(
                new JProperty("address", KnxWriteAddress),
                new JProperty("onstartread", KnxReadInit),
                new JProperty("validity", 3000),
                new JProperty("dpt_id", GetDpt()),
                new JProperty("mode", "W")
                )
                );


            // Added without any check, so a missing feedback address still produces an entry, with
            // a null address.
            l.Add(new JObject(
                new JProperty("address", KnxFeedbackAddress),
                new JProperty("onstartread", KnxReadInit),
                new JProperty("validity", 3000),
                new JProperty("dpt_id", GetDpt()),
                new JProperty("mode", "R")
                )
                );

            return l;
        }
    }
}
