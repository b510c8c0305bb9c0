/*
 * Describes a UPnP device change: its arguments as name/value strings, plus the device udn, which
 * the delegate also receives separately.
 */
using System.Collections.Generic;

public delegate void msUPnPDeviceUpdate(msUPnPChangeDescriptor descriptor, string udn);

public class msUPnPChangeDescriptor
{
    private Dictionary<string, string> _arguments = new Dictionary<string, string>();
    public Dictionary<string, string> arguments
    {
        set { _arguments = value;}
        get { return _arguments;}
    }

    private string _udn = "";
    public string udn
    {
        set { _udn = value; }
        get { return _udn; }
    }
}
