/*
 * Carries one plugin message (plugin, command, sender, receiver, component reference and string
 * parameters) between JSON text and an object. ToString writes the JSON by hand and Base64-encodes
 * each parameter value. The two ToLogicDataTunnelProtocol overloads read either raw JSON text or
 * an already parsed dictionary. They keep only messages addressed to the given id or to the
 * broadcast id, and they return null for anything else or on any error. Parsed parameter values
 * stay Base64-encoded; DecodeBase64 turns one back into text.
 */
using System;
using System.Collections.Generic;
using fastJSON;

/// <summary>
/// Instances are read-only after construction; every field is set once in the constructor and
/// exposed only through getters.
/// </summary>
public class LogicDataTunnelProtocol
{
    private ELogicDataTunnelPluginType _plugin = ELogicDataTunnelPluginType.Unknown;
   
    private ELogicDataTunnelCommandType _command = ELogicDataTunnelCommandType.Unknown;

    /// <summary>
    /// The constructor always overwrites this, so an instance built with no dictionary holds null
    /// here, not an empty dictionary.
    /// </summary>
    private Dictionary<string, string> _parameters = new Dictionary<string, string>();

    private string _senderID = "";
    private string _receiverID = "";

    private string _componentReference = "";

    /// <summary>
    /// These receiver ids are compared by exact string equality in the parsers; only
    /// EVE_BROADCAST_ID is accepted there in addition to the caller's own id.
    /// </summary>
    private static string EVE_LOGIC_ID = "EVE_Logic";
    private static string EVE_BROADCAST_ID = "EVE_Broadcast";
    private static string EVE_CLOUD_ID = "JALROVEX_Cloud";
    private static string EVE_MANAGER_ID = "EVEManager";


    /// <summary>
    /// The dictionary is stored by reference, so later changes the caller makes to it show up in
    /// parameters and in ToString output.
    /// </summary>
    public LogicDataTunnelProtocol(ELogicDataTunnelPluginType plugin, ELogicDataTunnelCommandType command, string senderID,string receiverID, string componentReference, Dictionary<string, string> parameters = null)
	{
        _plugin = plugin;
        _command = command;
        _parameters = parameters;
        _senderID = senderID;
        _receiverID = receiverID;

        _componentReference = componentReference;
	}

    public ELogicDataTunnelPluginType plugin
    {
        get
        {
            return _plugin;
        }
    }

    public ELogicDataTunnelCommandType command
    {
        get
        {
            return _command;
        }
    }

    /// <summary>
    /// Returns the stored dictionary itself, which may be null; callers must null-check before
    /// iterating.
    /// </summary>
    public Dictionary<string, string> parameters
    {
        get
        {
            return _parameters;
        }
    }

    public string senderID
    {
        get
        {
            return _senderID;
        }
    }

    public string receiverID
    {
        get
        {
            return _receiverID;
        }
    }

    public string componentReference
    {
        get
        {
            return _componentReference;
        }
    }

    /// <summary>
    /// Lets other code address messages to these fixed endpoints without hard-coding the strings.
    /// </summary>
    public static string EVELogicID
    {
        get
        {
            return EVE_LOGIC_ID;
        }
    }

    public static string EVEBroadcastID
    {
        get
        {
            return EVE_BROADCAST_ID;
        }
    }

    public static string EVECloudID
    {
        get
        {
            return EVE_CLOUD_ID;
        }
    }

    public static string EVEManagerID
    {
        get
        {
            return EVE_MANAGER_ID;
        }
    }

    /// <summary>
    /// The output is not stable: each call stamps the current local time, so two calls on the same
    /// instance can give different text.
    /// </summary>
    public override string ToString()
    {
        string protocol = "";

        
        // A null or empty dictionary takes the else branch, which leaves the parameters array out
        // entirely instead of writing an empty one.
        if (_parameters != null && _parameters.Count > 0)
        {
           
            // The JSON is built by string concatenation. Plugin and command are written lower-case
            // to match the parser's switch values, and only parameter values are Base64-encoded.
            // The other fields, including keys, are JSON-escaped as they go in. The timestamp uses
            // the local culture's default format.
            protocol = "{ \"plugin\":\"" + _plugin.ToString().ToLower() + "\",\"command\":\"" + _command.ToString().ToLower() + "\",\"sender\":\"" + EscapeJson(_senderID) + "\",\"receiver\":\"" + EscapeJson(_receiverID) + "\",\"timestamp\":\"" + DateTime.Now.ToString() + "\",\"componentreference\":\"" + EscapeJson(_componentReference) + "\",\"parameters\":[";

            // Each entry becomes {"key":"...","value":"..."} followed by a comma; e.g. key a,
            // value x gives {"key":"a","value":"eA=="}, because the UTF-8 byte of x encodes to
            // eA==.
            foreach (KeyValuePair<string, string> kvp in parameters)
            {
                protocol += "{\"key\":\"" + EscapeJson(kvp.Key) + "\",\"value\":\"" + EncodeBase64(kvp.Value) + "\"},";
            }

            // Count is above zero here, so at least one entry was written and the last character
            // is always that entry's trailing comma; cutting it keeps the array valid JSON.
            protocol = protocol.Substring(0, protocol.Length - 1);
            protocol += "]}";
        }
        else
        {
            // Same header as the branch above, closed right after componentreference.
            protocol = "{ \"plugin\":\"" + _plugin.ToString().ToLower() + "\",\"command\":\"" + _command.ToString().ToLower() + "\",\"sender\":\"" + EscapeJson(_senderID) + "\",\"receiver\":\"" + EscapeJson(_receiverID) + "\",\"timestamp\":\"" + DateTime.Now.ToString() + "\",\"componentreference\":\"" + EscapeJson(_componentReference) + "\"}";

        }

        return protocol;
    }

    /// <summary>
    /// Returns null for empty input, for JSON missing receiver or any of the five required header
    /// keys, for a receiver other than id or the broadcast id, and for any exception. The timestamp
    /// key must exist but its value is never read.
    /// </summary>
    public static LogicDataTunnelProtocol ToLogicDataTunnelProtocol(string json, string id)
    {
        LogicDataTunnelProtocol protocol = null;

        // Null and empty text skip parsing and leave protocol null.
        if (!string.IsNullOrEmpty(json))
        {
            try
            {
                
                // If the text parses to something other than an object, such as an array, the
                // as-cast gives null; the ContainsKey call below then throws, and the catch turns
                // that into a null result.
                var result= fastJSON.JSON.Parse(json) as Dictionary<string, object>;

                // Receiver is checked before the other keys, so a message for someone else is
                // dropped without checking that its other keys are present.
                if (result.ContainsKey("receiver"))
                {
                    string receiverID = result["receiver"].ToString();

                    // Comparison is exact and case-sensitive.
                    if (receiverID == id || receiverID == EVE_BROADCAST_ID)
                    {
                        // All five keys must be present; parameters is optional.
                        if (result.ContainsKey("plugin") && result.ContainsKey("command") && result.ContainsKey("sender") &&
                            result.ContainsKey("timestamp") && result.ContainsKey("componentreference"))
                        {
                            ELogicDataTunnelPluginType plugin = ELogicDataTunnelPluginType.Unknown;
                            ELogicDataTunnelCommandType command = ELogicDataTunnelCommandType.Unknown;

                            Dictionary<string, string> parameters = new Dictionary<string, string>();

                            string sender = "";
                            string receiver = "";
                            string componentReference = "";

                            // Plugin names are lower-cased before matching, so UPnP and upnp both
                            // map to UPnP; an unlisted name gives Unknown instead of rejecting the
                            // message.
                            switch (result["plugin"].ToString().ToLower())
                            {
                                case "upnp":
                                    plugin = ELogicDataTunnelPluginType.UPnP;
                                    break;
                                case "goto":
                                    plugin = ELogicDataTunnelPluginType.GoTo;
                                    break;
                                case "message":
                                    plugin = ELogicDataTunnelPluginType.Message;
                                    break;
                                case "form":
                                    plugin = ELogicDataTunnelPluginType.Form;
                                    break;
                                case "alexa":
                                    plugin = ELogicDataTunnelPluginType.Alexa;
                                    break;
                                case "onvif":
                                    plugin = ELogicDataTunnelPluginType.Onvif;
                                    break;
                                case "bot":
                                    plugin = ELogicDataTunnelPluginType.Bot;
                                    break;
                                case "powermeter":
                                    plugin = ELogicDataTunnelPluginType.PowerMeter;
                                    break;
                                case "rgblight":
                                    plugin = ELogicDataTunnelPluginType.RGBLight;
                                    break;
                                case "forcetimer":
                                    plugin = ELogicDataTunnelPluginType.ForceTimer;
                                    break;
                                case "timer":
                                    plugin = ELogicDataTunnelPluginType.Timer;
                                    break;
                                case "checkin":
                                    plugin = ELogicDataTunnelPluginType.CheckIn;
                                    break;
                                case "hue":
                                    plugin = ELogicDataTunnelPluginType.HUE;
                                    break;
                                default:
                                    plugin = ELogicDataTunnelPluginType.Unknown;
                                    break;
                            }

                            // Unlike plugin, command is not lower-cased: only exactly request or
                            // response match, which is the form ToString writes; Request or
                            // REQUEST becomes Unknown.
                            switch (result["command"].ToString())
                            {
                                case "request":
                                    command = ELogicDataTunnelCommandType.Request;
                                    break;
                                case "response":
                                    command = ELogicDataTunnelCommandType.Response;
                                    break;
                                default:
                                    command = ELogicDataTunnelCommandType.Unknown;
                                    break;
                            }

                            sender = result["sender"].ToString();
                            receiver = result["receiver"].ToString();
                            componentReference = result["componentreference"].ToString();

                            // A missing parameters key yields an empty dictionary, never null.
                            if (result.ContainsKey("parameters"))
                            {
                                // If parameters is not a JSON array, results is null and the
                                // foreach throws; if an element is not an object, the cast in the
                                // foreach throws. Either way the catch returns null.
                                var results = result["parameters"] as List<Object>;

                                foreach (Dictionary<string, Object> subResult in results)
                                {
                                    if (subResult.ContainsKey("key") && subResult.ContainsKey("value"))
                                    {
                                        // Entries lacking key or value are skipped silently. A
                                        // repeated key makes Add throw, so a message with two
                                        // entries named a is rejected as a whole. Values are kept
                                        // as received, still Base64-encoded.
                                        parameters.Add(subResult["key"].ToString(), subResult["value"].ToString());
                                    }
                                }
                            }

                            // The new object never carries the received timestamp.
                            protocol = new LogicDataTunnelProtocol(plugin, command, sender, receiver, componentReference, parameters);
                        }
                        else
                        {
                            // Malformed command, must have plugin command and timestamp
                            return null;
                        }
                    }
                    else
                    {
                        // The command is not for me.
                        return null;
                    }
                }
                else
                {
                    // The command has no recipient.
                    return null;
                }
            }
            catch (Exception e)
            {
                // The message is logged and protocol is still null here, so an exception always
                // ends in a null result.
                syvelin.Console.WriteLine("[Error][ToLogicDataTunnelProtocol(string)][" + e.Message + "]");
            }
        }

        return protocol;
    }

    /// <summary>
    /// Same rules as the string overload, for input already parsed into a dictionary, so the caller
    /// can inspect the JSON before deciding to build a message.
    /// </summary>
    public static LogicDataTunnelProtocol ToLogicDataTunnelProtocol(Dictionary<string, object> json, string id)
    {
        LogicDataTunnelProtocol protocol = null;

        // A null dictionary returns null without logging.
        if (json!=null)
        {
            try
            {
                if (json.ContainsKey("receiver"))
                {
                    string receiverID = json["receiver"].ToString();

                    // Same addressing rule as the string overload: own id or broadcast only.
                    if (receiverID == id || receiverID == EVE_BROADCAST_ID)
                    {
                        if (json.ContainsKey("plugin") && json.ContainsKey("command") && json.ContainsKey("sender") &&
                            json.ContainsKey("timestamp") && json.ContainsKey("componentreference"))
                        {
                            ELogicDataTunnelPluginType plugin = ELogicDataTunnelPluginType.Unknown;
                            ELogicDataTunnelCommandType command = ELogicDataTunnelCommandType.Unknown;

                            Dictionary<string, string> parameters = new Dictionary<string, string>();

                            string sender = "";
                            string receiver = "";
                            string componentReference = "";

                            switch (json["plugin"].ToString().ToLower())
                            {
                                case "upnp":
                                    plugin = ELogicDataTunnelPluginType.UPnP;
                                    break;
                                case "goto":
                                    plugin = ELogicDataTunnelPluginType.GoTo;
                                    break;
                                case "message":
                                    plugin = ELogicDataTunnelPluginType.Message;
                                    break;
                                case "form":
                                    plugin = ELogicDataTunnelPluginType.Form;
                                    break;
                                case "alexa":
                                    plugin = ELogicDataTunnelPluginType.Alexa;
                                    break;
                                case "onvif":
                                    plugin = ELogicDataTunnelPluginType.Onvif;
                                    break;
                                case "bot":
                                    plugin = ELogicDataTunnelPluginType.Bot;
                                    break;
                                case "powermeter":
                                    plugin = ELogicDataTunnelPluginType.PowerMeter;
                                    break;
                                case "rgblight":
                                    plugin = ELogicDataTunnelPluginType.RGBLight;
                                    break;
                                case "forcetimer":
                                    plugin = ELogicDataTunnelPluginType.ForceTimer;
                                    break;
                                case "timer":
                                    plugin = ELogicDataTunnelPluginType.Timer;
                                    break;
                                case "checkin":
                                    plugin = ELogicDataTunnelPluginType.CheckIn;
                                    break;
                                case "hue":
                                    plugin = ELogicDataTunnelPluginType.HUE;
                                    break;
                                default:
                                    plugin = ELogicDataTunnelPluginType.Unknown;
                                    break;
                            }

                            switch (json["command"].ToString())
                            {
                                case "request":
                                    command = ELogicDataTunnelCommandType.Request;
                                    break;
                                case "response":
                                    command = ELogicDataTunnelCommandType.Response;
                                    break;
                                default:
                                    command = ELogicDataTunnelCommandType.Unknown;
                                    break;
                            }

                            sender = json["sender"].ToString();
                            receiver = json["receiver"].ToString();
                            componentReference = json["componentreference"].ToString();

                            if (json.ContainsKey("parameters"))
                            {
                                var results = json["parameters"] as List<Object>;

                                foreach (Dictionary<string, Object> subResult in results)
                                {
                                    if (subResult.ContainsKey("key") && subResult.ContainsKey("value"))
                                    {
                                        parameters.Add(subResult["key"].ToString(), subResult["value"].ToString());
                                    }
                                }
                            }

                            protocol = new LogicDataTunnelProtocol(plugin, command, sender, receiver, componentReference, parameters);
                        }
                        else
                        {
                            // Malformed command, must have plugin command and timestamp
                            return null;
                        }
                    }
                    else
                    {
                        // The command is not for me.
                        return null;
                    }
                }
                else
                {
                    // The command has no recipient.
                    return null;
                }
            }
            catch (Exception e)
            {
                // Any failure from a cast, a null value or a duplicate key ends here with a null
                // result.
                syvelin.Console.WriteLine("[Error][ToLogicDataTunnelProtocol(string)][" + e.Message + "]");
            }
        }

        return protocol;
    }

    /// <summary>
    /// Reverses EncodeBase64 for parameter values that the parsers hand back still encoded.
    /// </summary>
    public static string DecodeBase64(string message)
    {
        // Starting from the input means any failure returns the original text unchanged; e.g.
        // hello! has six characters, is not valid Base64 and comes back as is. Text that happens
        // to be valid Base64 is decoded even if it was never encoded.
        string returnValue = message;

        try
        {
            // A null message throws here and is caught, so null comes back as null.
            byte[] encodedDataAsBytes = Convert.FromBase64String(message);
            returnValue = System.Text.Encoding.UTF8.GetString(encodedDataAsBytes);
        }
        catch (Exception)
        {

        }

        return returnValue;
    }

    /// <summary>
    /// Escapes a value for use inside a JSON string literal. Null becomes an empty string.
    /// </summary>
    private static string EscapeJson(string value)
    {
        if (value == null)
        {
            return "";
        }

        // Sized to the input length, since unescaped text keeps that length and escapes only add
        // to it.
        System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
        foreach (char c in value)
        {
            // Quote and backslash would end or corrupt the string literal, so each gets a leading
            // backslash; e.g. a"b becomes a\"b.
            if (c == '"' || c == '\\')
            {
                sb.Append('\\').Append(c);
            }
            else if (c < 0x20)
            {
                sb.Append("\\u").Append(((int)c).ToString("x4"));
            }
            else
            {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Applied to every parameter value in ToString, so values may hold quotes, newlines or any
    /// Unicode without breaking the JSON, because Base64 output has only letters, digits, +, / and
    /// =.
    /// </summary>
    public static string EncodeBase64(string message)
    {
        // Starting from an empty string means a failure, such as a null message making GetBytes
        // throw, yields an empty value instead of an exception.
        string returnValue = "";

        try
        {
            // UTF-8 is the encoding DecodeBase64 reads back, so the two must stay in step for
            // non-ASCII text to survive the round trip.
            byte[] encodedDataAsBytes = System.Text.Encoding.UTF8.GetBytes(message);
            returnValue = Convert.ToBase64String(encodedDataAsBytes);
        }
        catch (Exception)
        {

        }

        return returnValue;
    }
}
