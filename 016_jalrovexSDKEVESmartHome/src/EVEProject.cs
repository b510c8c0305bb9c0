/*
 * Project model made of users and components, written under the keys users and components. Both
 * lists start empty, so callers can add to them without null checks.
 */
using Newtonsoft.Json;
using System; using jalrovex.Cloud.API.Client;
using System.Collections.Generic;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEProject
    {

        [JsonProperty(PropertyName = "users")]
        public List<EVEUser> Users { get; set; } = new List<EVEUser>();

        [JsonProperty(PropertyName = "components")]
        public List<EVEComponent> Components { get; set; } = new List<EVEComponent>();


    }
}
