/*
 * Pairs a name with an untyped value and serializes both, writing null for the value whenever
 * Newtonsoft cannot convert it.
 */
using Newtonsoft.Json.Linq;

namespace jalrovex.SDK.IoT.Spaces
{
    public class DeviceAttribute
    {
        public string Name { get; set; } = "";
        public object Value { get; set; } = "";

        public JObject ToJson()
        {
            JObject Result = new JObject();

            Result.Add("name", Name);
            try
            {
                Result.Add("value", JToken.FromObject(Value));
            }
            catch
            {
                Result.Add("value", null);
            }
            return Result;
        }
    }
}
