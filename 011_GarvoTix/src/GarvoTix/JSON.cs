/*
 * Exposes JSON parsing as a static call that delegates to JSONNode.Parse.
 */
using GarvoTix;
using syvelin;

namespace GarvoTix
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }
}
