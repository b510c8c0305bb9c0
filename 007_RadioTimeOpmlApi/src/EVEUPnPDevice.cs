/*
 * Holds one UPnP device entry: its display name, IP, udn, device type and the EVE commands
 * attached to it. The device type is set only by the constructor and has no setter; name, IP, udn
 * and the command list can be reassigned later.
 */
using System.Collections.Generic;

public class EVEUPnPDevice
{
    private string _deviceName = "";
    private string _ip = "";
    private string _udn = "";
    private EUPnPDeviceType _deviceType = EUPnPDeviceType.Unknown;
    private List<EVEUPnPCommand> _eveDeviceCommands = new List<EVEUPnPCommand>();


    /// <summary>
    /// Constructor
    /// </summary>
    public EVEUPnPDevice(string deviceName , string ip , string udn , List<EVEUPnPCommand> eveDeviceCommands , EUPnPDeviceType deviceType)
    {
        _deviceName = deviceName;
        _ip = ip;
        _udn = udn;
        // The caller's list is stored by reference, so later changes to it show here. A null
        // argument leaves eveDeviceCommands null in place of the empty default.
        _eveDeviceCommands = eveDeviceCommands;
        _deviceType = deviceType;
    }

    /// <summary>
    /// deviceName 
    /// </summary>
    public string deviceName
    {
        get { return _deviceName; }
        set { _deviceName = value; }
    }

    public string ip
    {
        get { return _ip; }
        set { _ip = value; }
    }

    public string udn
    {
        get { return _udn; }
        set { _udn = value; }
    }

    /// <summary>
    /// deviceType
    /// </summary>
    public EUPnPDeviceType deviceType
    {
        get { return _deviceType; }
    }

    /// <summary>
    /// eveDeviceCommands 
    /// </summary>
    public List<EVEUPnPCommand> eveDeviceCommands
    {
        get { return _eveDeviceCommands; }
        set { _eveDeviceCommands = value; }
    }
}
