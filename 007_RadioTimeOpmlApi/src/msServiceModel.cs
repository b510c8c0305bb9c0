/*
 * Read-only model of a media service, holding a name, a type and an optional icon URL, which
 * ToString writes out as a JSON object.
 */
using System;

/// <summary>
/// Summary description for msServiceModel
/// </summary>
public class msServiceModel
{
    private string _serviceName = "";
    private string _iconURL = "";
    private msEServiceType _serviceType = msEServiceType.Unknown;
    public msServiceModel(string serviceName, msEServiceType serviceType, string iconURL = "")
    {
        _serviceName = serviceName;
        _serviceType = serviceType;
        _iconURL = iconURL;
    }

    public string serviceName
    {
        get { return _serviceName; }
    }

    public string iconURL
    {
        get { return _iconURL; }
    }

    public msEServiceType serviceType
    {
        get { return _serviceType; }
    }

    public override string ToString()
    {
        // The type is written as the lowercased enum name, so msEServiceType.Unknown becomes
        // "unknown".
        return "{\"name\":\"" + _serviceName + "\",\"type\":\"" + _serviceType.ToString().ToLower() + "\",\"iconURL\":\"" + _iconURL + "\"}";
    }
}
