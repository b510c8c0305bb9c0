/*
 * Holds one named device attribute whose Value can be any object; ToJson serializes it with
 * JToken.FromObject and writes null when that throws, and both fields start as empty strings.
 */
using System.Linq.Expressions;

using Newtonsoft.Json.Linq;

namespace jalrovex.iot.spaces
{
    public class DeviceAttribute
    {
        public string Name { get; set; } = "";
        public object Value { get; set; } = "";

        public JObject ToJson()
        {
            JObject json = new JObject();
            json.Add("name", Name);

            try
            {
                json.Add("value", JToken.FromObject(Value));
            }
            catch
            {
                json.Add("value", null);
            }
      


            return json;
        }
    }
}
