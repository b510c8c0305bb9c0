/*
 * Pairs a trait type with a string-to-string parameter map; ToJson writes the enum name, Unknown
 * by default, and the map as a JSON object, or null when serializing the map throws.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace jalrovex.iot.spaces
{
    public class DeviceTrait
    {
        public TraitType TraitType { get; set; } = TraitType.Unknown;

        public Dictionary<string, string> EveParametersBind { get; set; }

        public JObject ToJson()
        {
            JObject json = new JObject();
            json.Add("trait_type", TraitType.ToString());

            try
            {
                json.Add("eve_parameters_bind", JToken.FromObject(EveParametersBind));
            }
            catch
            {
                json.Add("eve_parameters_bind", null);
            }

            return json;
        }
    }
}
