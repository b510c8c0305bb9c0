/*
 * Ties a user's interface to a skin and a scene and tags it with a UI type, which stays UNKNOWN
 * until set.
 */
using Newtonsoft.Json;
using System; using jalrovex.Cloud.API.Client;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVESceneUI
    {
        [JsonProperty(PropertyName = "skin")]
        public EVESceneSkin Skin { get; set; }

        [JsonProperty(PropertyName = "scene")]
        public EVEScene Scene { get; set; }

        [JsonProperty(PropertyName = "sceneUIType")]
        public EVESceneUIType SceneUIType { get; set; } = EVESceneUIType.UNKNOWN;
    }
}
