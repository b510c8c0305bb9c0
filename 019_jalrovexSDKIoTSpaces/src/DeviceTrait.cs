/*
 * Pairs a trait type with a string map of bound parameters and serializes both to JSON.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.SDK.IoT.Spaces
{
    public class DeviceTrait
    {
        public TraitType TraitType { get; set; } = TraitType.Unknown;

        /// <summary>
        /// Has no default, so it stays null until set, and ToJson then writes eve_parameters_bind
        /// as null through its catch.
        /// </summary>
        public Dictionary<string, string> EveParametersBind { get; set; }

        public JObject ToJson()
        {
            JObject Result = new JObject();

            Result.Add("trait_type", TraitType.ToString());
            try
            {
                Result.Add("eve_parameters_bind", JToken.FromObject(EveParametersBind));
            }
            catch
            {
                Result.Add("eve_parameters_bind", null);
            }
            return Result;
        }
    }
}
