/*
 * Empty skin type, referenced by EVESceneUI and written as an empty JSON object.
 */
using Newtonsoft.Json;
using System; using jalrovex.Cloud.API.Client;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVESceneSkin
    {
    }
}
