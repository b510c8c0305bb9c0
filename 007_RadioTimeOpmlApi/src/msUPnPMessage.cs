/*
 * Builds and reads the JSON payloads of UPnP player commands carried through
 * LogicDataTunnelProtocol. The Create...Parameters methods gather string values into a dictionary.
 * GetParameters chooses the matching Encode...Command method, which turns that dictionary into
 * short JSON text stored under the command's lower-cased enum name. The request and response
 * builders then wrap that dictionary in a LogicDataTunnelProtocol and return its string form. On
 * the receiving side, StringToEmsUPnPCommand maps a name back to the enum, and
 * DecodeMessageParameters passes each value through LogicDataTunnelProtocol.DecodeBase64. The
 * class keeps no state, and every method is static, so call order doesn't matter.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class msUPnPMessage
{
    /// <summary>
    /// Builds an ack response. CreateAckParameters turns the bool into "True" or "False", and the
    /// Ack case of GetParameters lower-cases it into JSON, so true gives the single entry "ack"
    /// holding {"value":true}. The command type here is Response, unlike the request builders
    /// below; the plugin type and the three id arguments match theirs.
    /// </summary>
    public static string CreateAckLogicDataProtocolResponse(bool ackValue)
    {
        LogicDataTunnelProtocol protocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP,
                                                                        ELogicDataTunnelCommandType.Response,
                                                                        LogicDataTunnelProtocol.EVELogicID,
                                                                        LogicDataTunnelProtocol.EVEBroadcastID,
                                                                        LogicDataTunnelProtocol.EVEBroadcastID,
                                                                        GetParameters(EmsUPnPCommand.Ack, CreateAckParameters(ackValue)));

        return protocol.ToString();
    }

    /// <summary>
    /// Returns a dictionary with at most one entry. Its key is the command's enum name lower-cased,
    /// which matches the strings StringToEmsUPnPCommand accepts: NextTrack gives "nexttrack", which
    /// maps back to NextTrack. Its value is the JSON text from that command's encoder. Commands
    /// with no case here, such as Browse, PlayerInfo or Unknown, give an empty dictionary. The
    /// input dictionary is only read.
    /// </summary>
    public static Dictionary<string, string> GetParameters(EmsUPnPCommand upnp_command_type, Dictionary<string, string> parameters)
    {
        Dictionary<string, string> messageParameters = new Dictionary<string, string>();

        switch (upnp_command_type)
        {
            case EmsUPnPCommand.Play:
                {
                    messageParameters.Add(upnp_command_type.ToString().ToLower(), EncodePlayCommand(parameters));
                    break;
                }
            case EmsUPnPCommand.Pause:
                {
                    messageParameters.Add(upnp_command_type.ToString().ToLower(), EncodePauseCommand(parameters));
                    break;
                }
            case EmsUPnPCommand.Stop:
                {
                    messageParameters.Add(upnp_command_type.ToString().ToLower(), EncodeStopCommand(parameters));
                    break;
                }
            case EmsUPnPCommand.NextTrack:
                {
                    messageParameters.Add(upnp_command_type.ToString().ToLower(), EncodeNextTrackCommand(parameters));
                    break;
                }
            case EmsUPnPCommand.PreviousTrack:
                {
                    messageParameters.Add(upnp_command_type.ToString().ToLower(), EncodePreviousTrackCommand(parameters));
                    break;
                }
            case EmsUPnPCommand.Volume:
                {
                    messageParameters.Add(upnp_command_type.ToString().ToLower(), EncodeVolumeCommand(parameters));
                    break;
                }
            case EmsUPnPCommand.Mute:
                {
                    messageParameters.Add(upnp_command_type.ToString().ToLower(), EncodeMuteCommand(parameters));
                    break;
                }
            case EmsUPnPCommand.PlayModeNormal:
                {
                    messageParameters.Add(upnp_command_type.ToString().ToLower(), EncodePlayModeNormalCommand(parameters));
                    break;
                }
            case EmsUPnPCommand.PlayModeRepeatAll:
                {
                    messageParameters.Add(upnp_command_type.ToString().ToLower(), EncodePlayModeRepeatAllCommand(parameters));
                    break;
                }
            case EmsUPnPCommand.PlayModeRepeatOne:
                {
                    messageParameters.Add(upnp_command_type.ToString().ToLower(), EncodePlayModeRepeatOneCommand(parameters));
                    break;
                }
            case EmsUPnPCommand.PlayModeShuffleNoRepeat:
                {
                    messageParameters.Add(upnp_command_type.ToString().ToLower(), EncodePlayModeShuffleNoRepeatCommand(parameters));
                    break;
                }
            case EmsUPnPCommand.PlayModeShuffle:
                {
                    messageParameters.Add(upnp_command_type.ToString().ToLower(), EncodePlayModeShuffleCommand(parameters));
                    break;
                }
            case EmsUPnPCommand.PlayModeShuffleRepeatOne:
                {
                    messageParameters.Add(upnp_command_type.ToString().ToLower(), EncodePlayModeShuffleRepeatOneCommand(parameters));
                    break;
                }
            case EmsUPnPCommand.PlayUrl:
                {
                    // EncodePlayURLCommand writes anything only when url, udn and autostart are
                    // all present.
                    messageParameters.Add(upnp_command_type.ToString().ToLower(), EncodePlayURLCommand(parameters));
                    break;
                }
            case EmsUPnPCommand.Ack:
                {
                    messageParameters.Add(upnp_command_type.ToString().ToLower(), EncodeAckCommand(parameters));
                    break;
                }

            // The "devices" text is passed through verbatim, so the array built by
            // CreateDevicesListParameters becomes the value unchanged; without that key the value
            // is "[]".
            case EmsUPnPCommand.DevicesList:
                {
                    messageParameters.Add(upnp_command_type.ToString().ToLower(), EncodeUPnPDevicesListCommand(parameters));
                    break;
                }
            // The passed parameters are ignored here, and the value is always the empty object
            // "{}", whatever CreateUPnPGraphRequestParameters put into them.
            case EmsUPnPCommand.UPnPGraph:
                {
                    messageParameters.Add(upnp_command_type.ToString().ToLower(), "{}");
                    break;
                }
        }

        return messageParameters;

    }

    private static string EscapeJsonString(string value)
    {
        if (value == null)
        {
            return "";
        }

        // The capacity starts at the input length, the least the output can be, since escaping
        // only adds characters.
        StringBuilder sb = new StringBuilder(value.Length);
        foreach (char c in value)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                case '\b': sb.Append("\\b"); break;
                case '\f': sb.Append("\\f"); break;
                default:
                    // U+2028 and U+2029 are legal unescaped in JSON but end a line in JavaScript
                    // source, so escaping them keeps the output usable there too.
                    if (c < 0x20 || c == '\u2028' || c == '\u2029')
                    {
                        sb.Append("\\u").Append(((int)c).ToString("x4"));
                    }
                    else
                    {
                        sb.Append(c);
                    }
                    break;
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Places the "value" entry lower-cased into the JSON without quotes or escaping, so the caller
    /// must supply text that is already valid JSON once lower-cased ("True" gives true). When the
    /// entry is absent the result is an empty object.
    /// </summary>
    public static string EncodeAckCommand(Dictionary<string, string> parameters)
    {
        string cmd = "";
        string ackValue = "";
        
        // TryGetValue leaves ackValue null when the key is missing, so that case takes the else
        // branch before any ToLower call. If the key is present, its value must not be null,
        // because ToLower is called on it.
        if(parameters.TryGetValue("value", out ackValue)) {
            // CreateAckParameters(false) stores "False", which becomes {"value":false}. The value
            // is not escaped or quoted, so any other text is inserted as it stands.
            cmd = "{\"value\":" + ackValue.ToLower()+ "}";
        } else {
            cmd = "{}";
        }

        return cmd;
    }

    /// <summary>
    /// Builds a play request. CreatePlayParameters puts the udn under "udn", and GetParameters
    /// stores {"udn":"..."} under "play". A LogicDataTunnelProtocol built with the UPnP plugin
    /// type, Request and the EVELogicID/EVEBroadcastID values then returns its string form. The
    /// pause, stop, track and play-mode builders below repeat this, changing only the command and
    /// the parameter builder.
    /// </summary>
    public static string CreatePlayLogicDataProtocolRequest(string udn)
    {
        LogicDataTunnelProtocol protocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP,
                                                                       ELogicDataTunnelCommandType.Request,
                                                                       LogicDataTunnelProtocol.EVELogicID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       GetParameters(EmsUPnPCommand.Play, CreatePlayParameters(udn)));

        return protocol.ToString();
    }

    public static string CreatePauseLogicDataProtocolRequest(string udn)
    {
        LogicDataTunnelProtocol protocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP,
                                                                       ELogicDataTunnelCommandType.Request,
                                                                       LogicDataTunnelProtocol.EVELogicID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       GetParameters(EmsUPnPCommand.Pause, CreatePauseParameters(udn)));

        return protocol.ToString();
    }

    public static string CreateStopLogicDataProtocolRequest(string udn)
    {
        LogicDataTunnelProtocol protocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP,
                                                                       ELogicDataTunnelCommandType.Request,
                                                                       LogicDataTunnelProtocol.EVELogicID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       GetParameters(EmsUPnPCommand.Stop, CreateStopParameters(udn)));

        return protocol.ToString();
    }

    public static string CreateNextTrackLogicDataProtocolRequest(string udn)
    {
        LogicDataTunnelProtocol protocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP,
                                                                       ELogicDataTunnelCommandType.Request,
                                                                       LogicDataTunnelProtocol.EVELogicID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       GetParameters(EmsUPnPCommand.NextTrack, CreateNextTrackParameters(udn)));

        return protocol.ToString();
    }

    public static string CreatePreviousTrackLogicDataProtocolRequest(string udn)
    {
        LogicDataTunnelProtocol protocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP,
                                                                       ELogicDataTunnelCommandType.Request,
                                                                       LogicDataTunnelProtocol.EVELogicID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       GetParameters(EmsUPnPCommand.PreviousTrack, CreatePreviousTrackParameters(udn)));

        return protocol.ToString();
    }

    /// <summary>
    /// The float goes through CreateVolumeParameters as text and ends up quoted in the JSON. For
    /// example, 0.5 gives {"udn":"...","value":"0.5"} under "volume", or "0,5" under a culture
    /// whose decimal separator is a comma.
    /// </summary>
    public static string CreateVolumeLogicDataProtocolRequest(string udn, float value)
    {
        LogicDataTunnelProtocol protocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP,
                                                                       ELogicDataTunnelCommandType.Request,
                                                                       LogicDataTunnelProtocol.EVELogicID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       GetParameters(EmsUPnPCommand.Volume, CreateVolumeParameters(udn, value)));

        return protocol.ToString();
    }

    /// <summary>
    /// The mute flag reaches the JSON as the quoted, capitalised string "True" or "False", unlike
    /// the ack value, which is lower-cased and unquoted.
    /// </summary>
    public static string CreateMuteLogicDataProtocolRequest(string udn, bool value)
    {
        LogicDataTunnelProtocol protocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP,
                                                                       ELogicDataTunnelCommandType.Request,
                                                                       LogicDataTunnelProtocol.EVELogicID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       GetParameters(EmsUPnPCommand.Mute, CreateMuteParameters(udn, value)));

        return protocol.ToString();
    }

    public static string CreatePlayModeNormalLogicDataProtocolRequest(string udn)
    {
        LogicDataTunnelProtocol protocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP,
                                                                       ELogicDataTunnelCommandType.Request,
                                                                       LogicDataTunnelProtocol.EVELogicID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       GetParameters(EmsUPnPCommand.PlayModeNormal, CreatePlayModeNormalParameters(udn)));

        return protocol.ToString();
    }

    public static string CreatePlayModeRepeatAllLogicDataProtocolRequest(string udn)
    {
        LogicDataTunnelProtocol protocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP,
                                                                       ELogicDataTunnelCommandType.Request,
                                                                       LogicDataTunnelProtocol.EVELogicID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       GetParameters(EmsUPnPCommand.PlayModeRepeatAll, CreatePlayModeRepeatAllParameters(udn)));

        return protocol.ToString();
    }

    public static string CreatePlayModeRepeatOneLogicDataProtocolRequest(string udn)
    {
        LogicDataTunnelProtocol protocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP,
                                                                       ELogicDataTunnelCommandType.Request,
                                                                       LogicDataTunnelProtocol.EVELogicID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       GetParameters(EmsUPnPCommand.PlayModeRepeatOne, CreatePlayModeRepeatOneParameters(udn)));

        return protocol.ToString();
    }

    public static string CreatePlayModeShuffleNoRepeatLogicDataProtocolRequest(string udn)
    {
        LogicDataTunnelProtocol protocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP,
                                                                       ELogicDataTunnelCommandType.Request,
                                                                       LogicDataTunnelProtocol.EVELogicID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       GetParameters(EmsUPnPCommand.PlayModeShuffleNoRepeat, CreatePlayModeShuffleNoRepeatParameters(udn)));

        return protocol.ToString();
    }

    public static string CreatePlayModeShuffleLogicDataProtocolRequest(string udn)
    {
        LogicDataTunnelProtocol protocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP,
                                                                       ELogicDataTunnelCommandType.Request,
                                                                       LogicDataTunnelProtocol.EVELogicID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       GetParameters(EmsUPnPCommand.PlayModeShuffle, CreatePlayModeShuffleParameters(udn)));

        return protocol.ToString();
    }

    public static string CreatePlayModeShuffleRepeatOneLogicDataProtocolRequest(string udn)
    {
        LogicDataTunnelProtocol protocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP,
                                                                       ELogicDataTunnelCommandType.Request,
                                                                       LogicDataTunnelProtocol.EVELogicID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       GetParameters(EmsUPnPCommand.PlayModeShuffleRepeatOne, CreatePlayModeShuffleRepeatOneParameters(udn)));

        return protocol.ToString();
    }

    /// <summary>
    /// This method takes udn then url, while CreatePlayURLParameters takes url then udn, so the
    /// call passes them swapped to match; keep that order when editing either method. autostart
    /// defaults to true and reaches the JSON as the quoted string "True" or "False".
    /// </summary>
    public static string CreatePlayUrlLogicDataProtocolRequest(string udn, string url, bool autostart = true)
    {
        LogicDataTunnelProtocol protocol = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP,
                                                                       ELogicDataTunnelCommandType.Request,
                                                                       LogicDataTunnelProtocol.EVELogicID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID,
                                                                       LogicDataTunnelProtocol.EVEBroadcastID, 
                                                                       GetParameters(EmsUPnPCommand.PlayUrl, CreatePlayURLParameters(url, udn, autostart)));

        return protocol.ToString();
    }

    public static string CreateBrowseLogicDataProtocolRequest()
    {
        return "";
    }

    public static string CreateDevicesListLogicDataProtocolRequest()
    {
        return "";
    }

    /// <summary>
    /// This request passes EVELogicID in the second id position, where every other builder here
    /// passes EVEBroadcastID. Its payload is always "upnpgraph" holding "{}", because GetParameters
    /// ignores the parameters for UPnPGraph.
    /// </summary>
    public static string CreateGetUPnPGraphLogicDataProtocolRequest()
    {
        LogicDataTunnelProtocol protocol = new LogicDataTunnelProtocol(
                                                            ELogicDataTunnelPluginType.UPnP,
                                                            ELogicDataTunnelCommandType.Request,
                                                            LogicDataTunnelProtocol.EVELogicID,
                                                            LogicDataTunnelProtocol.EVELogicID,
                                                            LogicDataTunnelProtocol.EVEBroadcastID,
                                                            GetParameters(EmsUPnPCommand.UPnPGraph, CreateUPnPGraphRequestParameters())
                                                         );

        return protocol.ToString();
    }

    public static string CreateGetUPnPGraphLogicDataProtocolResponse()
    {
        return "";
    }

    /// <summary>
    /// Matching ignores case because of ToLower, so "NextTrack" and "nexttrack" both give
    /// NextTrack. Unmatched text gives Unknown rather than throwing, but the command must not be
    /// null. The names cover every key GetParameters writes, plus browse, playerinfo, playermode,
    /// searchradio and services.
    /// </summary>
    public static EmsUPnPCommand StringToEmsUPnPCommand(string command)
    {
        switch(command.ToLower())
        {
            case "play": { return EmsUPnPCommand.Play; }
            case "pause": { return EmsUPnPCommand.Pause; }
            case "stop": { return EmsUPnPCommand.Stop; }
            case "nexttrack": { return EmsUPnPCommand.NextTrack; }
            case "previoustrack": { return EmsUPnPCommand.PreviousTrack; }
            case "volume": { return EmsUPnPCommand.Volume; }
            case "mute": { return EmsUPnPCommand.Mute; }
            case "playmodenormal": { return EmsUPnPCommand.PlayModeNormal; }
            case "playmoderepeatall": { return EmsUPnPCommand.PlayModeRepeatAll; }
            case "playmoderepeatone": { return EmsUPnPCommand.PlayModeRepeatOne; }
            case "playmodeshufflenorepeat": { return EmsUPnPCommand.PlayModeShuffleNoRepeat; }
            case "playmodeshuffle": { return EmsUPnPCommand.PlayModeShuffle; }
            case "playmodeshufflerepeatone": { return EmsUPnPCommand.PlayModeShuffleRepeatOne; }
            case "playurl": { return EmsUPnPCommand.PlayUrl; }
            case "browse": { return EmsUPnPCommand.Browse; }
            case "deviceslist": { return EmsUPnPCommand.DevicesList; }
            case "ack": { return EmsUPnPCommand.Ack; }
            case "upnpgraph": { return EmsUPnPCommand.UPnPGraph; }
            case "playerinfo": { return EmsUPnPCommand.PlayerInfo; }
            case "playermode": { return EmsUPnPCommand.PlayerMode; }
            case "searchradio": { return EmsUPnPCommand.SearchRadio; }
            case "services": { return EmsUPnPCommand.Services; }
            default: { return EmsUPnPCommand.Unknown; }
        }
    }

    /// <summary>
    /// Returns a new dictionary with the same keys, each value passed through
    /// LogicDataTunnelProtocol.DecodeBase64; the input dictionary is left unchanged.
    /// </summary>
    public static Dictionary<string, string> DecodeMessageParameters(Dictionary<string, string> parameters)
    {
        Dictionary<string, string> decodedParameters = new Dictionary<string, string>();

        foreach (KeyValuePair<string, string> entry in parameters)
        {
            decodedParameters.Add(entry.Key, LogicDataTunnelProtocol.DecodeBase64(entry.Value));
        }

        return decodedParameters;
    }

    /// <summary>
    /// bool.ToString gives "True" or "False" with a capital letter. That text is the tunnel's ack
    /// value; EncodeAckCommand places it lower-cased into the JSON.
    /// </summary>
    public static Dictionary<string, string> CreateAckParameters(bool value)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("value", value.ToString());

        return parameters;
    }

    /// <summary>
    /// Joins each device's ToString text with commas inside brackets, without escaping. The result
    /// is a valid JSON array only if each text is valid JSON: devices whose texts are {"a":1} and
    /// {"b":2} give [{"a":1},{"b":2}], and an empty list gives [].
    /// </summary>
    public static Dictionary<string, string> CreateDevicesListParameters(List<UPnPDevice> devices)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        string jsonList = "[";
        foreach (UPnPDevice device in devices)
        {
            jsonList = jsonList + device.ToString() + ",";
        }
        // The trailing comma is cut only when at least one item was added. With an empty list the
        // last character is the opening bracket, which must stay.
        if (devices.Count > 0)
        {
            jsonList = jsonList.Substring(0, jsonList.Length - 1);
        }
        jsonList = jsonList + "]";

        parameters.Add("devices", jsonList);

        return parameters;
    }

    /// <summary>
    /// Joins the radios exactly as CreateDevicesListParameters joins devices, including the
    /// empty-list case, and stores the result under "radios".
    /// </summary>
    public static Dictionary<string, string> CreateRadioListParameters(List<msRadioModel> radios)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        string jsonList = "[";
        foreach (msRadioModel radio in radios)
        {
            jsonList = jsonList + radio.ToString() + ",";
        }

        if (radios.Count > 0)
        {
            jsonList = jsonList.Substring(0, jsonList.Length - 1);
        }

        jsonList = jsonList + "]";

        parameters.Add("radios", jsonList);

        return parameters;
    }

    /// <summary>
    /// Uses the same joining, stored under "services"; an empty list gives "[]".
    /// </summary>
    public static Dictionary<string, string> CreateServiceParameters(List<msServiceModel> services)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        string jsonList = "[";
        foreach (msServiceModel service in services)
        {
            jsonList = jsonList + service.ToString() + ",";
        }

        if (services.Count > 0)
        {
            jsonList = jsonList.Substring(0, jsonList.Length - 1);
        }

        jsonList = jsonList + "]";

        parameters.Add("services", jsonList);

        return parameters;
    }

    /// <summary>
    /// autostart.ToString gives "True" or "False". EncodePlayURLCommand keeps that capitalisation
    /// inside quotes.
    /// </summary>
    public static Dictionary<string, string> CreatePlayURLParameters(string url, string udn, bool autostart = true)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("url", url);
        parameters.Add("udn", udn);
        parameters.Add("autostart", autostart.ToString());

        return parameters;
    }

    /// <summary>
    /// The play, pause, stop, track and play-mode builders share this shape: a single "udn" entry
    /// stored as given. Escaping happens later, in the encoders.
    /// </summary>
    public static Dictionary<string, string> CreatePlayParameters(string udn)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("udn", udn);

        return parameters;
    }

    public static Dictionary<string, string> CreatePauseParameters(string udn)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("udn", udn);

        return parameters;
    }

    public static Dictionary<string, string> CreateStopParameters(string udn)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("udn", udn);

        return parameters;
    }

    public static Dictionary<string, string> CreatePreviousTrackParameters(string udn)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("udn", udn);

        return parameters;
    }

    public static Dictionary<string, string> CreateNextTrackParameters(string udn)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("udn", udn);

        return parameters;
    }

    public static Dictionary<string, string> CreateVolumeParameters(string udn, float value)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("udn", udn);
        // float.ToString uses the current culture, so the decimal separator depends on it.
        parameters.Add("value", value.ToString());

        return parameters;
    }

    public static Dictionary<string, string> CreateMuteParameters(string udn, bool value)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("udn", udn);
        parameters.Add("value", value.ToString());

        return parameters;
    }

    public static Dictionary<string, string> CreatePlayModeNormalParameters(string udn)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("udn", udn);

        return parameters;
    }

    public static Dictionary<string, string> CreatePlayModeRepeatAllParameters(string udn)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("udn", udn);

        return parameters;
    }

    public static Dictionary<string, string> CreatePlayModeRepeatOneParameters(string udn)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("udn", udn);

        return parameters;
    }

    public static Dictionary<string, string> CreatePlayModeShuffleNoRepeatParameters(string udn)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("udn", udn);

        return parameters;
    }

    public static Dictionary<string, string> CreatePlayModeShuffleParameters(string udn)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("udn", udn);

        return parameters;
    }

    public static Dictionary<string, string> CreatePlayModeShuffleRepeatOneParameters(string udn)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("udn", udn);

        return parameters;
    }

    /// <summary>
    /// Uses the same joining as CreateDevicesListParameters, but the key is "upnpGraph" with a
    /// capital G, while the request uses "upnpgraph". A default Dictionary compares keys
    /// case-sensitively, so these are two different keys.
    /// </summary>
    public static Dictionary<string, string> CreateUPnPGraphParameters(List<UPnPDevice> devices)
    {
        Dictionary<string, string> messageParameters = new Dictionary<string, string>();

        string jsonList = "[";
        foreach (UPnPDevice device in devices)
        {
            jsonList = jsonList + device.ToString() + ",";
        }
        if (devices.Count > 0)
        {
            jsonList = jsonList.Substring(0, jsonList.Length - 1);
        }
        jsonList = jsonList + "]";

        messageParameters.Add("upnpGraph", jsonList);

        return messageParameters;
    }

    /// <summary>
    /// GetParameters never reads this empty value; it writes "{}" for UPnPGraph regardless.
    /// </summary>
    public static Dictionary<string, string> CreateUPnPGraphRequestParameters()
    {
        Dictionary<string, string> messageParameters = new Dictionary<string, string>();

        messageParameters.Add("upnpgraph", "");

        return messageParameters;
    }

    /// <summary>
    /// Feeds EncodeBrowseCommand, which writes anything only when both udn and id are present.
    /// </summary>
    public static Dictionary<string, string> CreateBrowseParameters(string udn, string id)
    {
        Dictionary<string, string> messageParameters = new Dictionary<string, string>();

        messageParameters.Add("udn", udn);
        messageParameters.Add("id", id);

        return messageParameters;
    }

    /// <summary>
    /// On a miss, out sets cmd to null, and the branch replaces it with "[]". A present entry is
    /// returned verbatim and unescaped, so it must already be JSON.
    /// </summary>
    public static string EncodeUPnPDevicesListCommand(Dictionary<string, string> parameters)
    {
        string cmd = "";

        if (!parameters.TryGetValue("devices", out cmd))
        {
            cmd = "[]";
        }

        return cmd;
    }

    /// <summary>
    /// Always returns "{}", the same value GetParameters writes for UPnPGraph.
    /// </summary>
    public static string EncodeUPnPGraphCommand(Dictionary<string, string> parameters)
    {
        string cmd = "{";

        cmd = cmd + "}";

        return cmd;
    }

    /// <summary>
    /// All three keys must be present; if any is missing, the result is the empty object {}, not a
    /// partial one. Each value is escaped and quoted, autostart included. For example, url a"b, udn
    /// u1 and autostart True give {"url":"a\"b","udn":"u1","autostart":"True"}.
    /// </summary>
    public static string EncodePlayURLCommand(Dictionary<string, string> parameters)
    {
        string cmd = "{";

        if (parameters.ContainsKey("url") && parameters.ContainsKey("udn") && parameters.ContainsKey("autostart"))
        {
            cmd = cmd + "\"url\":\"" + EscapeJsonString(parameters["url"]) + "\",\"udn\":\"" + EscapeJsonString(parameters["udn"]) + "\",\"autostart\":\"" + EscapeJsonString(parameters["autostart"]) + "\"";
        }

        cmd = cmd + "}";

        return cmd;
    }

    /// <summary>
    /// With a udn entry the result is {"udn":"&lt;escaped udn&gt;"}; without one it is {}. A null
    /// udn value escapes to "" and gives {"udn":""}.
    /// </summary>
    public static string EncodePlayCommand(Dictionary<string, string> parameters)
    {
        string cmd = "{";

        if (parameters.ContainsKey("udn"))
        {
            cmd = cmd + "\"udn\":\"" + EscapeJsonString(parameters["udn"]) + "\"";
        }

        cmd = cmd + "}";

        return cmd;
    }

    /// <summary>
    /// Same output as EncodePlayCommand; GetParameters tells them apart only by the "pause" key.
    /// </summary>
    public static string EncodePauseCommand(Dictionary<string, string> parameters)
    {
        string cmd = "{";

        if (parameters.ContainsKey("udn"))
        {
            cmd = cmd + "\"udn\":\"" + EscapeJsonString(parameters["udn"]) + "\"";
        }

        cmd = cmd + "}";

        return cmd;
    }

    /// <summary>
    /// Same output as EncodePlayCommand, placed under the "stop" key.
    /// </summary>
    public static string EncodeStopCommand(Dictionary<string, string> parameters)
    {
        string cmd = "{";

        if (parameters.ContainsKey("udn"))
        {
            cmd = cmd + "\"udn\":\"" + EscapeJsonString(parameters["udn"]) + "\"";
        }

        cmd = cmd + "}";

        return cmd;
    }

    /// <summary>
    /// Same output as EncodePlayCommand, placed under "nexttrack".
    /// </summary>
    public static string EncodeNextTrackCommand(Dictionary<string, string> parameters)
    {
        string cmd = "{";

        if (parameters.ContainsKey("udn"))
        {
            cmd = cmd + "\"udn\":\"" + EscapeJsonString(parameters["udn"]) + "\"";
        }

        cmd = cmd + "}";

        return cmd;
    }

    /// <summary>
    /// Same output as EncodePlayCommand, placed under "previoustrack".
    /// </summary>
    public static string EncodePreviousTrackCommand(Dictionary<string, string> parameters)
    {
        string cmd = "{";

        if (parameters.ContainsKey("udn"))
        {
            cmd = cmd + "\"udn\":\"" + EscapeJsonString(parameters["udn"]) + "\"";
        }

        cmd = cmd + "}";

        return cmd;
    }

    /// <summary>
    /// Both keys are needed, or the result is {}. The value is quoted, so a volume of 0.5 appears
    /// as the JSON string "0.5", not as a number.
    /// </summary>
    public static string EncodeVolumeCommand(Dictionary<string, string> parameters)
    {
        string cmd = "{";

        if (parameters.ContainsKey("udn") && parameters.ContainsKey("value"))
        {
            cmd = cmd + "\"udn\":\"" + EscapeJsonString(parameters["udn"]) + "\",\"value\":\"" + EscapeJsonString(parameters["value"]) + "\"";
        }

        cmd = cmd + "}";

        return cmd;
    }

    /// <summary>
    /// Both keys are needed. The mute value stays the quoted text "True" or "False" from
    /// bool.ToString.
    /// </summary>
    public static string EncodeMuteCommand(Dictionary<string, string> parameters)
    {
        string cmd = "{";

        if (parameters.ContainsKey("udn") && parameters.ContainsKey("value"))
        {
            cmd = cmd + "\"udn\":\"" + EscapeJsonString(parameters["udn"]) + "\",\"value\":\"" + EscapeJsonString(parameters["value"]) + "\"";
        }

        cmd = cmd + "}";

        return cmd;
    }

    /// <summary>
    /// The play-mode encoders write only the udn. The mode itself is carried by the key
    /// GetParameters stores the JSON under, such as "playmoderepeatall".
    /// </summary>
    public static string EncodePlayModeNormalCommand(Dictionary<string, string> parameters)
    {
        string cmd = "{";

        if (parameters.ContainsKey("udn"))
        {
            cmd = cmd + "\"udn\":\"" + EscapeJsonString(parameters["udn"]) + "\"";
        }

        cmd = cmd + "}";

        return cmd;
    }

    public static string EncodePlayModeRepeatAllCommand(Dictionary<string, string> parameters)
    {
        string cmd = "{";

        if (parameters.ContainsKey("udn"))
        {
            cmd = cmd + "\"udn\":\"" + EscapeJsonString(parameters["udn"]) + "\"";
        }

        cmd = cmd + "}";

        return cmd;
    }

    public static string EncodePlayModeRepeatOneCommand(Dictionary<string, string> parameters)
    {
        string cmd = "{";

        if (parameters.ContainsKey("udn"))
        {
            cmd = cmd + "\"udn\":\"" + EscapeJsonString(parameters["udn"]) + "\"";
        }

        cmd = cmd + "}";

        return cmd;
    }

    public static string EncodePlayModeShuffleNoRepeatCommand(Dictionary<string, string> parameters)
    {
        string cmd = "{";

        if (parameters.ContainsKey("udn"))
        {
            cmd = cmd + "\"udn\":\"" + EscapeJsonString(parameters["udn"]) + "\"";
        }

        cmd = cmd + "}";

        return cmd;
    }

    public static string EncodePlayModeShuffleCommand(Dictionary<string, string> parameters)
    {
        string cmd = "{";

        if (parameters.ContainsKey("udn"))
        {
            cmd = cmd + "\"udn\":\"" + EscapeJsonString(parameters["udn"]) + "\"";
        }

        cmd = cmd + "}";

        return cmd;
    }

    public static string EncodePlayModeShuffleRepeatOneCommand(Dictionary<string, string> parameters)
    {
        string cmd = "{";

        if (parameters.ContainsKey("udn"))
        {
            cmd = cmd + "\"udn\":\"" + EscapeJsonString(parameters["udn"]) + "\"";
        }

        cmd = cmd + "}";

        return cmd;
    }

    /// <summary>
    /// Both udn and id are needed, or the result is {}. For example, udn u1 and id 0 give
    /// {"udn":"u1","id":"0"}.
    /// </summary>
    public static string EncodeBrowseCommand(Dictionary<string, string> parameters)
    {
        string cmd = "{";

        if (parameters.ContainsKey("udn") && parameters.ContainsKey("id"))
        {
            cmd = cmd + "\"udn\":\"" + EscapeJsonString(parameters["udn"]) + "\",\"id\":\"" + EscapeJsonString(parameters["id"]) + "\"";
        }

        cmd = cmd + "}";

        return cmd;
    }

    /// <summary>
    /// jsonFolders is stored verbatim, with no escaping or checking, so the caller must supply
    /// finished JSON text.
    /// </summary>
    public static Dictionary<string, string> CreateBrowseResponseParameters(string jsonFolders)
    {
        Dictionary<string, string> messageParameters = new Dictionary<string, string>();

        messageParameters.Add("browse", jsonFolders);

        return messageParameters;
    }

    /// <summary>
    /// Builds a JSON array of nine one-key objects in a fixed order: trackPosition, trackDuration,
    /// playMode, trackName, artistName, playState, volumeValue, albumArtURI and muteValue. Every
    /// value is a quoted string. Null text arguments escape to "", so an omitted albumArtURI gives
    /// "albumArtURI":"". The udn goes beside the array as its own entry.
    /// </summary>
    public static Dictionary<string, string> CreatePlayerInfoResponseParameters(string udn, string position, string duration, string playMode, string playState, string trackName, string artistName, float volumeValue, bool muteValue, string albumArtURI = "")
    {
        Dictionary<string, string> messageParameters = new Dictionary<string, string>();

        string jsonPlayerInfo = "[{\"trackPosition\":\"" + EscapeJsonString(position) + "\"},";
        jsonPlayerInfo = jsonPlayerInfo + "{\"trackDuration\":\"" + EscapeJsonString(duration) + "\"},";
        jsonPlayerInfo = jsonPlayerInfo + "{\"playMode\":\"" + EscapeJsonString(playMode) + "\"},";
        jsonPlayerInfo = jsonPlayerInfo + "{\"trackName\":\"" + EscapeJsonString(trackName) + "\"},";
        jsonPlayerInfo = jsonPlayerInfo + "{\"artistName\":\"" + EscapeJsonString(artistName) + "\"},";
        jsonPlayerInfo = jsonPlayerInfo + "{\"playState\":\"" + EscapeJsonString(playState) + "\"},";
        // volumeValue is turned into text by string concatenation, which uses the current culture
        // and skips EscapeJsonString. For example, 0.75 gives "0.75", or "0,75" under a
        // comma-decimal culture.
        jsonPlayerInfo = jsonPlayerInfo + "{\"volumeValue\":\"" + volumeValue + "\"},";
        jsonPlayerInfo = jsonPlayerInfo + "{\"albumArtURI\":\"" + EscapeJsonString(albumArtURI) + "\"},";
        // muteValue becomes "True" or "False" with a capital letter. This line also closes the
        // array with ], so any field added after it must move the bracket.
        jsonPlayerInfo = jsonPlayerInfo + "{\"muteValue\":\"" + muteValue.ToString() + "\"}]";

        // Unlike the values inside the array, udn is stored raw, without escaping.
        messageParameters.Add("udn", udn);
        messageParameters.Add("playerInfo", jsonPlayerInfo);

        return messageParameters;
    }
}
