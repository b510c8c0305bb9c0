using System.Collections.Generic;

/// <summary>
/// Delegates for the events that plugins and services raise. Most pass either a message string or
/// the changed objects.
/// </summary>
public delegate void DiscoveryEvent(string message);

public delegate void syvelinISCPConnectionEvent();

public delegate void syvelinISCPMessageEvent(string message);

public delegate void msCalendarAppointmentsEvent(List<msCalendar> calendars);

public delegate void msCookiesAuthenticationEvent(string jSessionID);

public delegate void msEISCPServerEvent(string message);

/// <summary>
/// The client ID tells which connected client the form message belongs to.
/// </summary>
public delegate void msCalleRioFormMessageEvent(string message, string clientID);

public delegate void msCalleRioLoggedServerEvent(string scenarioID);

public delegate void msCallerioBridgeAttempsEvent(string serial, List<msCallerioAttempt> attempts);

public delegate void msCallerioBridgeUsersEvent(string serial, List<msCallerioUser> users);

/// <summary>
/// Passes only the new attempts, together with the reader they came from.
/// </summary>
public delegate void msCallerioReaderAttempts(List<msCallerioAttempt> newAttemps, msCallerioReader reader);

public delegate void msCallerioReaderEvent(msCallerioReader reader);

/// <summary>
/// The flag reports whether the reader is ready.
/// </summary>
public delegate void msCallerioReaderReadyEvent(msCallerioReader reader, bool isReady);

public delegate void msCallerioReaderUsers(List<msCallerioUser> newUsers, msCallerioReader reader);

public delegate void msFingerPrintFormMessageEvent(string message, string clientID);

public delegate void msFingerPrintLoggedServerEvent(string scenarioID);

public delegate void msHookKeyboardEvent(EmsKey key);

public delegate void msUPnPDeviceUpdate(msUPnPChangeDescriptor descriptor, string udn);

public delegate void msUPnPServerRefreshCommandEvent(string jsonChanges);

/// <summary>
/// Devices are keyed by a string.
/// </summary>
public delegate void msUPnPServerRefreshDevicesEvent(Dictionary<string, Mono.Upnp.Device> devices);

public delegate void xsFingerPrintEvent();
