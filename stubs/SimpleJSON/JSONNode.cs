// Stand-in for the SimpleJSON library the code vendored in namespace syvelin (served nowhere):
// JSONNode with the members its callers use. The reading is done by Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace syvelin
{
    /// <summary>
    /// A parsed JSON value: object, array or single value. A missing key or index reads as null.
    /// </summary>
    public class JSONNode
    {
        JToken token;

        JSONNode(JToken token)
        {
            this.token = token;
        }

        public static JSONNode Parse(string aJSON)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(aJSON)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                return wrap(JToken.ReadFrom(reader));
            }
        }

        static JSONNode wrap(JToken t)
        {
            if (t == null) return null;
            return new JSONNode(t);
        }

        public JSONNode this[string aKey]
        {
            get
            {
                JObject o = token as JObject;
                if (o == null) return null;
                return wrap(o[aKey]);
            }
        }

        public JSONNode this[int aIndex]
        {
            get
            {
                JArray a = token as JArray;
                if (a == null || aIndex < 0 || aIndex >= a.Count) return null;
                return wrap(a[aIndex]);
            }
        }

        /// <summary>
        /// Number of children of an object or array, 0 for a single value
        /// </summary>
        public int Count
        {
            get
            {
                if (token is JContainer) return ((JContainer)token).Count;
                return 0;
            }
        }

        /// <summary>
        /// The text of a single value ("" for null); the JSON text of an object or array
        /// </summary>
        public string Value
        {
            get
            {
                JValue v = token as JValue;
                if (v == null) return token.ToString(Formatting.None);
                if (v.Value == null) return "";
                if (v.Value is IFormattable) return ((IFormattable)v.Value).ToString(null, CultureInfo.InvariantCulture);
                return v.Value.ToString();
            }
        }

        public int AsInt
        {
            get
            {
                double d;
                if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return (int)d;
                return 0;
            }
        }

        public static implicit operator string(JSONNode d)
        {
            return d == null ? null : d.Value;
        }

        /// <summary>
        /// The JSON text of the node
        /// </summary>
        public override string ToString()
        {
            return token.ToString(Formatting.None);
        }
    }
}
