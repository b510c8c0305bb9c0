// Stand-in for fastJSON's JSON.Parse (the library is served nowhere): objects become
// Dictionary<string,object>, arrays List<object>, numbers long or double, true/false bool,
// null null, strings string. The reading is done by Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace fastJSON
{
    public static class JSON
    {
        public static object Parse(string json)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                JToken token = JToken.ReadFrom(reader);
                return toObject(token);
            }
        }

        static object toObject(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    Dictionary<string, object> d = new Dictionary<string, object>();
                    foreach (JProperty p in ((JObject)token).Properties())
                        d[p.Name] = toObject(p.Value);
                    return d;
                case JTokenType.Array:
                    List<object> l = new List<object>();
                    foreach (JToken t in (JArray)token)
                        l.Add(toObject(t));
                    return l;
                case JTokenType.Integer:
                    object v = ((JValue)token).Value;
                    if (v is long) return v;
                    return Convert.ToDouble(v);
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
