/*
 * Declares the event signatures used across the program: seven carry a single string, two pair a
 * message string with a client ID, two take no arguments, one passes an EmsKey, and one passes a
 * string-keyed map of Mono.Upnp devices.
 */
using System.Collections.Generic;

public delegate void DiscoveryEvent(string message);

public delegate void syvelinISCPConnectionEvent();

public delegate void syvelinISCPMessageEvent(string message);

public delegate void msCookiesAuthenticationEvent(string jSessionID);

public delegate void msEISCPServerEvent(string message);

public delegate void msCalleRioFormMessageEvent(string message, string clientID);

public delegate void msCalleRioLoggedServerEvent(string scenarioID);

public delegate void msFingerPrintFormMessageEvent(string message, string clientID);

public delegate void msFingerPrintLoggedServerEvent(string scenarioID);

public delegate void msHookKeyboardEvent(EmsKey key);

public delegate void msUPnPServerRefreshCommandEvent(string jsonChanges);

public delegate void msUPnPServerRefreshDevicesEvent(Dictionary<string, Mono.Upnp.Device> devices);

public delegate void xsFingerPrintEvent();
