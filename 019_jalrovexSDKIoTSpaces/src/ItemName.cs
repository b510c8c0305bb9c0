/*
 * Holds a primary name and a list of nicknames; ToString yields only the primary name, while
 * ToJson writes both.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace jalrovex.SDK.IoT.Spaces
{
    public class ItemName
    {
        public string Name { get; set; }= "";

        public List<string> Nicknames { get; set; } = new List<string>();

        public override string ToString()
        {
            return Name;
        }

        public JObject ToJson()
        {
            JObject Result = new JObject();
            Result.Add("name", Name);

            // Unlike the device collections, this is not guarded; Nicknames starts as an empty
            // list, which serializes as [].
            Result.Add("nicknames", JToken.FromObject(Nicknames));
            return Result; 
        }
    }
}
