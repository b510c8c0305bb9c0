/*
 * Thermostat parameters deserialized from "knx/..." keys, including write and feedback addresses
 * and two raw offset strings. The datapoint type is fixed at 9.001, which DptFactory.Get resolves
 * to the float converter xDpt9. ToJson always emits a write entry ("W") followed by a read entry
 * ("R"), each carrying KnxReadInit, a validity of 3000 and the dpt id. Both entries are emitted
 * even when an address is null or empty.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using xLogicKnx.Datapoints;

namespace xLogicKnx.Knx2Parameters
{
    public class KnxProprietiesThermo : KnxProprietiesBase
    {
        [JsonProperty("knx/feedback-address")]
        public string KnxFeedbackAddress { get; set; }

        [JsonProperty("knx/write-address")]
        public string KnxWriteAddress { get; set; }

        [JsonProperty("knx/raw-writeoffset")]
        public string KnxRawWriteoffset { get; set; }

        [JsonProperty("knx/raw-feedbackoffset")]
        public string KnxRawFeedbackoffset { get; set; }


        public override string GetDpt(object value = null)
        {
            return "9.001";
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

            // No address check is made, so a null write address still produces a "W" entry with a
            // null address.
            l.Add(new JObject(
                new JProperty("address", KnxWriteAddress),
                new JProperty("onstartread", KnxReadInit),
                new JProperty("validity", 3000),
                new JProperty("dpt_id", GetDpt()),
                new JProperty("mode", "W")
                )
                );


            // Same as the write entry: a missing feedback address still gives an "R" entry.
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
