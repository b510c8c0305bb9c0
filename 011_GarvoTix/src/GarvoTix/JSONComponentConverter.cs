using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarvoTix
{
    /// <summary>
    /// Reads a project component tolerantly: each key is matched to its property (by JsonProperty
    /// name, else by name), and a value that doesn't fit the property's type is skipped instead
    /// of failing the whole project. Writing uses the normal serialisation.
    /// </summary>
    public class JSONComponentConverter : JsonConverter
    {
        public override bool CanWrite { get { return false; } }

        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            JObject jo = JObject.Load(reader);
            object target = existingValue ?? Activator.CreateInstance(objectType);
            foreach (PropertyInfo p in objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!p.CanWrite || p.GetCustomAttribute<JsonIgnoreAttribute>() != null) continue;
                JsonPropertyAttribute jp = p.GetCustomAttribute<JsonPropertyAttribute>();
                string key = jp != null && jp.PropertyName != null ? jp.PropertyName : p.Name;
                JToken t = jo[key];
                if (t == null) continue;
                try
                {
                    p.SetValue(target, t.ToObject(p.PropertyType, serializer));
                }
                catch (Exception)
                {
                }
            }
            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
