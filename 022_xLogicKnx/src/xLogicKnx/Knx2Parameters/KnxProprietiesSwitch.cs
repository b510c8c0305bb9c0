/*
 * Switch parameters deserialized from "knx/write-address" and "knx/feedback-address" keys, with
 * the datapoint type fixed at 1.001, which DptFactory.Get resolves to xDpt1. ToJson emits a write
 * entry ("W") and a read entry ("R"), each carrying KnxReadInit, a validity of 3000 and the dpt
 * id. An entry is emitted only when its address is non-empty, so the list can hold two entries,
 * one or none.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using xLogicKnx.Datapoints;

namespace xLogicKnx.Knx2Parameters
{
    public class KnxProprietiesSwitch : KnxProprietiesBase
    {
        [JsonProperty("knx/write-address")]
        public string KnxWriteAddress { get; set; }

        [JsonProperty("knx/feedback-address")]
        public string KnxFeedbackAddress { get; set; }

        public override string GetDpt(object value = null)
        {
            return "1.001";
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


            // A null or empty write address skips the "W" entry; with only a feedback address the
            // list holds just the "R" entry.
            if (KnxWriteAddress != null && KnxWriteAddress != "")
            {
                l.Add(new JObject(
               new JProperty("address", KnxWriteAddress),
               new JProperty("onstartread", KnxReadInit),
               new JProperty("validity", 3000),
               new JProperty("dpt_id", GetDpt()),
               new JProperty("mode", "W")
               )
              );
            }

            // If both addresses are null or empty, an empty list is returned.
            if(KnxFeedbackAddress != null && KnxFeedbackAddress != "")
            {
                l.Add(new JObject(
                new JProperty("address", KnxFeedbackAddress),
                new JProperty("onstartread", KnxReadInit),
                new JProperty("validity", 3000),
                new JProperty("dpt_id", GetDpt()),
                new JProperty("mode", "R")
                )
               );
            }

            return l;
        }
    }
}
