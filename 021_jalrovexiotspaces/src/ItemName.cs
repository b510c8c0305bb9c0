/*
 * Holds an item's main name and its nicknames, defaulting to an empty name and an empty list;
 * ToString yields only Name, while ToJson writes both fields.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace jalrovex.iot.spaces
{
    public class ItemName
    {
        public string Name { get; set; } = "";
        public List<string> Nicknames { get; set; } = new List<string>();

        public override string ToString()
        {
            return Name;
        }

        public JObject ToJson()
        {
            JObject json = new JObject();
            json.Add("name", Name);
            json.Add("nicknames", JToken.FromObject(Nicknames));
            return json;
        }
    }

}
