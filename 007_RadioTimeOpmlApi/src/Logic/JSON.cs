/*
 * Passes JSON text to the JSONNode parser and returns its node unchanged.
 */
using Newtonsoft.Json;
using System.Linq.Expressions;
using syvelin;


namespace Logic
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }

}
