/*
 * Tuner parameters whose datapoint type comes from the KnxFunctionalBlock string instead of being
 * fixed. The chosen id then feeds DptFactory.Get, so the block decides which converter handles the
 * value. Reading uses the feedback address and writing uses the write address. ToJson emits a "W"
 * entry and an "R" entry only for addresses that are non-empty, as the switch does, each with
 * KnxReadInit, a validity of 3000 and the current dpt id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using xLogicKnx.Datapoints;

namespace xLogicKnx.Knx2Parameters
{
    public class KnxProprietiesTuner : KnxProprietiesBase
    {
        [JsonProperty("knx/write-address")]
        public string KnxWriteAddress { get; set; }

        [JsonProperty("knx/feedback-address")]
        public string KnxFeedbackAddress { get; set; }

        [JsonProperty("knx/raw-feedbackoffset")]
        public string KnxRawFeedbackoffset { get; set; }

        [JsonProperty("knx/raw-writeoffset")]
        public string KnxRawWriteoffset { get; set; }

        [JsonProperty("knx/functional-block")]
        public string KnxFunctionalBlock { get; set; }


        public override string GetDpt(object value = null)
        {
            string l = "";

            // "8" gives 5.002 (xDpt5), "U16" gives 7.001 (xDpt7), "S16" gives 8.001 (xDpt8), "F16"
            // gives 9.001 (xDpt9) and "F32" gives 14.001 (xDpt14). Block "8" and datapoint type 8
            // are unrelated; type 8 comes from "S16".
            switch (KnxFunctionalBlock)
            {
                case "8":
                    l = "5.002";
                    break;
                case "U16":
                    l = "7.001";
                    break;
                case "S16":
                    l = "8.001";
                    break;
                case "F16":
                    l = "9.001";
                    break;
                case "F32":
                    l = "14.001";
                    break;
            }

            // Any other block, including null, leaves the empty string, for which DptFactory.Get
            // finds no case and returns null.
            return l;
            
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

            // A null or empty write address skips the "W" entry.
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
            
            // A null or empty feedback address skips the "R" entry; an unknown functional block
            // still produces entries, with an empty dpt_id.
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
