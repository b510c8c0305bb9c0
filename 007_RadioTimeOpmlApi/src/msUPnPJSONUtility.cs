/*
 * Static converters between a string dictionary and JSON. As shown, the first returns an empty
 * string and the second null, whatever the input.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

/// <summary>
/// Summary description for msUPnPJSONUtility
/// </summary>
public class msUPnPJSONUtility
{

    public static string CommandResponseToJSON(Dictionary<string, string> parameters)
    {
        string clearJSON = "";
       
        return clearJSON;
    }

    public static Dictionary<string, string> JSONToCommandResponse(string json)
    {
        Dictionary<string, string> parameters = null;
        
        return parameters;
    }

}
