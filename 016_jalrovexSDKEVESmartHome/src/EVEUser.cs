/*
 * User account in a project: identity, login name and password, permission entries and the scene
 * UI shown to that user. Name, username, password and the permission list start empty rather than
 * null. UUID and SceneUI start null until assigned.
 */
using Newtonsoft.Json;
using System; using jalrovex.Cloud.API.Client;
using System.Collections.Generic;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVEUser
    {
        [JsonProperty(PropertyName = "UUID")]
        public string UUID { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; } = "";

        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; } = "";

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; } = "";

        [JsonProperty(PropertyName = "permissions")]
        public List<EVEUserPermission> Permissions { get; set; } = new List<EVEUserPermission>();

        [JsonProperty(PropertyName = "sceneUI")]
        public EVESceneUI SceneUI { get; set; }

    }
}
