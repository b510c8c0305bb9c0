/*
 * Declares conversion of a value to a JSON object and back.
 */
using Newtonsoft.Json.Linq;

namespace xLogicKnx.Datapoints
{
    public interface IConvertable
    {
        JObject FromValueToJson(object val);
        object FromJsonToValue(JObject val);
    }
}
