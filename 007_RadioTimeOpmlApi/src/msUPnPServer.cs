/*
 * Finds UPnP devices on the local network with the Mono.Upnp client plus a repeated SSDP M-SEARCH,
 * keeps them by UDN in two tables, and runs playback, rendering and content-directory actions on
 * them. Nothing is discovered until Thread_Start runs thread_procedure. That procedure attaches
 * the DeviceAdded/DeviceRemoved handlers, which sort each device into _devices or _boseDevices,
 * subscribe to its evented state and notify onRefreshDevices. State events flow from States
 * through ParseXML to onDeviceUpdate. Execute turns an ECommandType into an action name with
 * ECommandTypeToString, finds that action with GetServiceAction, fills default arguments and
 * builds a reply string by concatenation. GetFunctionOfDevice probes the same actions to decide
 * which commands the listing and JSON methods report for each device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Upnp;
using System.Net;
using System.Net.Sockets;
using Mono.Upnp.Control;
using System.Net.WebSockets;
using System.Threading;

/// <summary>
/// One instance owns the client, both device tables and both callbacks, so discovery and command
/// execution share the same state. The tables start empty, and discovery fills them only after
/// Thread_Start has run; until then Execute and the listing methods find no devices and return
/// false, "" or empty lists.
/// </summary>
public class msUPnPServer
{
    /// <summary>
    /// Exposes the live table of devices not routed to msBoseService, not a copy like the one
    /// GetDevices returns. If a new dictionary is assigned here, later DeviceAdded, DeviceRemoved,
    /// Execute and listing calls all work on that instance instead of the old one.
    /// </summary>
    public Dictionary<string, Device> devices
    {
        get
        {
            return _devices;
        }

        set
        {
            _devices = value;
        }
    }

    /// <summary>
    /// Callback notified after each device change. After an add it receives GetDevices(), a new
    /// dictionary holding both tables. After a remove it receives _devices itself, which holds only
    /// the devices not kept in _boseDevices. It is called outside _devicesLock on the thread that
    /// raised the discovery event, and any exception it throws is swallowed by that handler's
    /// catch.
    /// </summary>
    public msUPnPServerRefreshDevicesEvent onRefreshDevices
    {
        get
        {
            return _onRefreshDevices;
        }

        set
        {
            _onRefreshDevices = value;
        }
    }

    /// <summary>
    /// Callback that ParseXML invokes with a msUPnPChangeDescriptor and the UDN of the device
    /// subscribed in States. It runs synchronously inside the state variable's ValueChanged
    /// handler, so it runs on whatever thread raises that event, and an exception it throws is
    /// swallowed by ParseXML's catch.
    /// </summary>
    public msUPnPDeviceUpdate onDeviceUpdate
    {
        get
        {
            return _onDeviceUpdate;
        }

        set
        {
            _onDeviceUpdate = value;
        }
    }

    /// <summary>
    /// Candidate commands that GetFunctionOfDevice probes, in this order, for devices that do not
    /// get the fixed list; the order here is also the order of its result. A candidate is reported
    /// only if EEVECommandToECommandType gives at least one action kind the device has. Entries
    /// that map to an empty list there, such as Preset1 or ThumbsUp, can therefore never be
    /// reported through probing.
    /// </summary>
    List<EEVECommand> supportedCommand = new List<EEVECommand> { EEVECommand.Play,
            EEVECommand.Pause,
            EEVECommand.Stop,
            EEVECommand.NextTrack,
            EEVECommand.PreviousTrack,
            EEVECommand.Volume ,
            EEVECommand.Mute,
            EEVECommand.ThumbsUp,
            EEVECommand.ThumbsDown,
            EEVECommand.Bookmark,
            EEVECommand.Power,
            EEVECommand.VolumeUp,
            EEVECommand.VolumeDown,
            EEVECommand.Preset1,
            EEVECommand.Preset2,
            EEVECommand.Preset3,
            EEVECommand.Preset4,
            EEVECommand.Preset5,
            EEVECommand.Preset6,
            EEVECommand.AuxInput,
            EEVECommand.ShuffleOff,
            EEVECommand.ShuffleOn,
            EEVECommand.RepeatOff,
            EEVECommand.RepeatOne,
            EEVECommand.RepeatAll,
            EEVECommand.PlayPause,
            EEVECommand.AddFavorite,
            EEVECommand.RemoveFavorite,
            EEVECommand.PlayModeNormal,
            EEVECommand.PlayModeRepeatAll,
            EEVECommand.PlayModeRepeatOne,
            EEVECommand.PlayModeShuffleNoRepeat,
            EEVECommand.PlayModeShuffle,
            EEVECommand.PlayModeShuffleRepeatOne,
            EEVECommand.PlayUrl,
            EEVECommand.Browse,
            EEVECommand.PlayerInfo,
            EEVECommand.PlayerMode };



    /// <summary>
    /// Mono.Upnp client shared by Discovery and thread_procedure. The constructor creates it,
    /// Thread_Stop disposes it and sets it to null, and Thread_Start builds a replacement when it
    /// finds null, so a stopped server can be started again with a fresh client.
    /// </summary>
    Mono.Upnp.Client client = null;
    /// <summary>
    /// Devices keyed by UDN that are driven through UPnP actions. Together with _boseDevices it
    /// forms the whole device set: DeviceAdded places each new announcement in exactly one of the
    /// two tables, and DeviceRemoved and GetDeviceByUDN look in this one first.
    /// </summary>
    Dictionary<string, Device> _devices = new Dictionary<string, Device>();
    /// <summary>
    /// Devices for which msBoseService.isBoseSystem returned true, keyed by UDN. Execute hands
    /// their commands to msBoseService.Execute, GetFunctionOfDevice may give them a fixed command
    /// list without probing, and GetAllServerDevices leaves them out entirely.
    /// </summary>
    Dictionary<string, Device> _boseDevices = new Dictionary<string, Device>();
    // Discovery threads change both dictionaries while callers read them: each side takes this lock.
    readonly object _devicesLock = new object();

    msUPnPServerRefreshDevicesEvent _onRefreshDevices = null;
    msUPnPDeviceUpdate _onDeviceUpdate = null;
    /// <summary>
    /// Worker that runs thread_procedure. Thread_Start assigns it and Thread_Stop calls Stop on it,
    /// so Thread_Stop needs an earlier Thread_Start, or this field is still null when it is used.
    /// </summary>
    syvelinThread oThread = null;

    /// <summary>
    /// Evented variables that States looks for in every service. Each is turned into its name by
    /// ECommandTypeToString, giving "LastChange" and "FooChanged". A service that has neither
    /// variable gets no handler.
    /// </summary>
    List<ECommandType> _statesToRefresh = new List<ECommandType>() { ECommandType.LastChange, ECommandType.FooChanged };

    /* UPnP */
    public msUPnPServer()
    {
        // Only creates the client. No browse, no search and no event wiring happen until
        // Thread_Start runs thread_procedure.
        Init();
    }

    private void Init()
    {
        client = new Mono.Upnp.Client();
    }

    /// <summary>
    /// Attaches the add and remove handlers to the current client and then starts its browse. The
    /// handlers go on before BrowseAll, so announcements from that browse reach them.
    /// thread_procedure calls this once per run, after Thread_Start has made sure a client exists.
    /// </summary>
    private void Discovery()
    {
        client.DeviceAdded += new EventHandler<DeviceEventArgs>(Client_DeviceAdded);
        client.DeviceRemoved += new EventHandler<DeviceEventArgs>(Client_DeviceRemoved);
        client.BrowseAll();
    }

    /// <summary>
    /// Drops the device from whichever table holds its UDN and then notifies onRefreshDevices. A
    /// UDN held by neither table changes nothing but still triggers the callback. Any exception,
    /// including one thrown by the callback, is swallowed here, so nothing propagates back into the
    /// library's event dispatch.
    /// </summary>
    private void Client_DeviceRemoved(object sender, DeviceEventArgs e)
    {
        try
        {
            Console.WriteLine("[" + e.Operation + "][" + e.Device + "][" + e.Device.Udn + "]");

            lock (_devicesLock)
            {
                // Because of the else-if, only the first table found holding the UDN is touched.
                // DeviceAdded never puts one announcement into both tables, so one removal is
                // enough.
                if (_devices.ContainsKey(e.Device.Udn))
                {
                    _devices.Remove(e.Device.Udn);
                }
                else if (_boseDevices.ContainsKey(e.Device.Udn))
                {
                    _boseDevices.Remove(e.Device.Udn);
                }
            }

            // Runs after the lock is released, so the callback can call back into this class (for
            // example GetDevices) without waiting on _devicesLock held by this thread.
            if (_onRefreshDevices != null)
            {
                _onRefreshDevices(_devices);
            }
        }
        catch (Exception)
        {

        }
    }

    /// <summary>
    /// Stores a newly announced device, subscribes to its state events and then notifies
    /// onRefreshDevices with a merged copy. The steps run in this order so the callback already
    /// sees the device stored. If storing throws, States and the callback are both skipped.
    /// </summary>
    private void Client_DeviceAdded(object sender, DeviceEventArgs e)
    {
        try
        {
            Console.WriteLine("[" + e.Operation + "][" + e.Device + "][" + e.Device.Udn + "]");
            Console.WriteLine(e.Device.GetDevice().FriendlyName);

            // A null result from GetDevice skips storing, subscribing and the callback alike, so
            // no half-registered device is left behind.
            Device device = e.Device.GetDevice();
            if (device != null)
            {
                // Add throws on a UDN already present. The catch then swallows it, so a repeated
                // announcement is ignored and no refresh is sent. Bose systems are driven by key
                // messages (msBoseService), so they are kept apart.
                lock (_devicesLock)
                {
                    if (msBoseService.isBoseSystem(device))
                        _boseDevices.Add(e.Device.Udn, device);
                    else
                        _devices.Add(e.Device.Udn, device);
                }

                // States runs only after the Add above succeeded, so each stored UDN gets its
                // ValueChanged handlers attached once. A repeated announcement throws at Add and
                // attaches nothing more. The call is made outside the lock, so event subscription
                // does not hold up readers of the tables.
                States(e.Device.GetDevice());

                if (_onRefreshDevices != null)
                {
                    // GetDevices takes _devicesLock itself and returns a new dictionary, so the
                    // callback can keep or change what it receives without affecting either table.
                    _onRefreshDevices(GetDevices());
                }
            }

        }
        catch (Exception)
        {

        }
    }

    /// <summary>
    /// Subscribes to the evented variables of _statesToRefresh (LastChange) in every service of the
    /// device, so each change the device reports reaches ParseXML. A service that refuses the
    /// subscription is skipped.
    /// </summary>
    private void States(Device d)
    {
        // udn is copied into a local so every handler attached below reports the root device's
        // UDN, including for services of embedded devices that GetServiceController collected
        // recursively. Example: a LastChange event from a renderer nested inside a device whose
        // UDN is U reaches ParseXML with udn U.
        string udn = d.Udn;

        foreach (ServiceController controller in GetServiceController(d))
        {
            foreach (ECommandType state in _statesToRefresh)
            {
                try
                {
                    StateVariable variable = null;
                    // StateVariables is keyed by variable name. When the service lacks that name,
                    // TryGetValue returns false and no handler is attached. An exception for one
                    // service and variable pair is caught right here, so the remaining pairs are
                    // still tried.
                    if (controller.StateVariables.TryGetValue(ECommandTypeToString(state), out variable))
                    {
                        // The anonymous handler is never detached, so it stays attached as long as
                        // the state variable object exists. Each raised change passes NewValue,
                        // the raw event text, straight to ParseXML together with the captured udn.
                        variable.ValueChanged += delegate (object sender, StateVariableChangedArgs<string> args)
                        {
                            ParseXML(args.NewValue, udn);
                        };
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// Reads a LastChange event (Event/InstanceID/*[@val]) and raises onDeviceUpdate with the
    /// values it carries, e.g. arguments["volume"] for the Master volume.
    /// </summary>
    private void ParseXML(string xml, string udn)
    {
        // A null or empty event body returns before any parsing, so no update is raised for it.
        if (string.IsNullOrEmpty(xml))
            return;

        // Parsing happens before the try below, so only the field extraction and the callback are
        // covered by that catch.
        NanoXMLDocument document = msXMLUtility.xmlToNanoXMLDocument(xml);

        //Get tags
        string aVTransportURI = "";
        // One slot per recognized event variable. Each stays empty unless a matching child element
        // appears, and empty slots are left out of the descriptor further down.
        string aVTransportURIMetaData = "";
        string transportState = "";
        string transportStatus = "";
        string track = "";
        string duration = "";
        string metaData = "";
        string currentVolume = "";
        string mute = "";

        try
        {
            // Fields are read only from the InstanceID element under the root. If there is none,
            // every slot stays empty, the descriptor gets no arguments and no update is raised.
            NanoXMLNode node = document.RootNode["InstanceID"];
            if (node != null)
            {
                foreach (NanoXMLNode n in node.SubNodes)
                {
                    string val = "";
                    string channel = "";
                    // Each child carries its value in the val attribute and, for per-channel
                    // variables, its channel in channel. A child without val yields an empty
                    // value, which is later dropped just like a missing field.
                    foreach (NanoXMLAttribute a in n.Attributes)
                    {
                        if (a.Name == "val")
                            val = a.Value;
                        if (a.Name == "channel")
                            channel = a.Value;
                    }

                    // Child names are matched exactly and case-sensitively, and any other variable
                    // in the event is ignored. When a name appears more than once, the later
                    // element overwrites the earlier one.
                    switch (n.Name)
                    {
                        case "AVTransportURI": aVTransportURI = val; break;
                        case "AVTransportURIMetaData": aVTransportURIMetaData = val; break;
                        case "TransportState": transportState = val; break;
                        case "TransportStatus": transportStatus = val; break;
                        case "CurrentTrack": track = val; break;
                        case "CurrentTrackDuration": duration = val; break;
                        case "CurrentTrackMetaData": metaData = val; break;
                        // Volume and Mute are taken only for the Master channel or when no channel
                        // is given. Example: a Volume element with channel LF and val 30 is
                        // skipped, while one with channel Master and val 25 sets currentVolume to
                        // "25".
                        case "Volume": if (channel == "" || channel == "Master") currentVolume = val; break;
                        case "Mute": if (channel == "" || channel == "Master") mute = val; break;
                    }
                }
            }

            // Argument keys are the lowercased variable names. Only non-empty values are added, so
            // a variable reported with an empty value, such as cleared metadata, is not forwarded.
            // Example: an event holding only TransportState with val PLAYING yields arguments
            // containing just transportstate = PLAYING.
            msUPnPChangeDescriptor descriptor = new msUPnPChangeDescriptor();
            descriptor.udn = udn;
            if (aVTransportURI != "") descriptor.arguments.Add("avtransporturi", aVTransportURI);
            if (aVTransportURIMetaData != "") descriptor.arguments.Add("avtransporturimetadata", aVTransportURIMetaData);
            if (transportState != "") descriptor.arguments.Add("transportstate", transportState);
            if (transportStatus != "") descriptor.arguments.Add("transportstatus", transportStatus);
            if (track != "") descriptor.arguments.Add("track", track);
            if (duration != "") descriptor.arguments.Add("duration", duration);
            if (metaData != "") descriptor.arguments.Add("metadata", metaData);
            if (currentVolume != "") descriptor.arguments.Add("volume", currentVolume);
            if (mute != "") descriptor.arguments.Add("mute", mute);

            // Skipped when nothing was extracted or no callback is set. The udn is passed both
            // inside the descriptor and as the second argument.
            if (descriptor.arguments.Count > 0 && _onDeviceUpdate != null)
            {
                _onDeviceUpdate(descriptor, udn);
            }
        }
        catch
        {

        }
    }

    /// <summary>
    /// Collects a controller for every service of the device and then, depth-first, of its embedded
    /// devices, so the device's own services come before those of its children. A service whose
    /// GetController throws is left out and the others are still collected. An exception while
    /// walking the lists ends the walk but still returns whatever was gathered.
    /// </summary>
    private List<ServiceController> GetServiceController(Device device)
    {
        List<ServiceController> result = new List<ServiceController>();

        try
        {
            foreach (var service in device.Services)
            {
                try
                {
                    result.Add(service.GetController());
                }
                catch (Exception)
                {
                }
            }


            // Recursion covers embedded devices at any depth; a leaf device has an empty Devices
            // list and adds nothing here.
            if (device.Devices.Count > 0)
            {
                foreach (var d in device.Devices)
                {
                    List<ServiceController> controllers = GetServiceController(d);

                    foreach (var controller in controllers)
                    {
                        result.Add(controller);
                    }
                }
            }
        }
        catch (Exception)
        {

        }


        return result;

    }

    /// <summary>
    /// Looks in _devices first and falls back to _boseDevices, returning null when neither holds
    /// the UDN. A null udn makes TryGetValue throw ArgumentNullException, which the catch turns
    /// into a null result.
    /// </summary>
    private Device GetDeviceByUDN(string udn)
    {
        Device result = null;
        try
        {
            bool a = _devices.TryGetValue(udn, out result);
            if (!a)
            {
                _boseDevices.TryGetValue(udn, out result);
            }
        }
        catch (Exception)
        {

        }



        return result;
    }

    /// <summary>
    /// Lists the action kinds that make a capability available; GetFunctionOfDevice reports the
    /// capability when the device has any one of them. An empty list, returned for presets,
    /// favorites, the shuffle and repeat toggles, power, PlayPause and the like, means probing
    /// never reports that capability.
    /// </summary>
    private List<ECommandType> EEVECommandToECommandType(EEVECommand command)
    {
        List<ECommandType> result = new List<ECommandType>();

        switch (command)
        {
            case EEVECommand.AddFavorite:
                break;
            case EEVECommand.AuxInput:
                break;
            case EEVECommand.Bookmark:
                break;
            // Either GetMute or SetMute is enough for Mute to be reported. The same holds for
            // GetVolume and SetVolume under Volume.
            case EEVECommand.Mute:
                result.Add(ECommandType.GetMute);
                result.Add(ECommandType.SetMute);
                break;
            case EEVECommand.NextTrack:
                result.Add(ECommandType.NextTrack);
                break;
            case EEVECommand.None:
                break;
            case EEVECommand.Pause:
                result.Add(ECommandType.Pause);
                break;
            case EEVECommand.Play:
                result.Add(ECommandType.Play);
                break;
            // All the play-mode kinds resolve to one action name, "SetPlayMode", in
            // ECommandTypeToString, so probing any of them tests for the same action. A device
            // that has SetPlayMode is therefore reported with every play-mode command and with
            // PlayerMode.
            case EEVECommand.PlayModeNormal:
                result.Add(ECommandType.SetPlayModeNormal);
                break;
            case EEVECommand.PlayModeRepeatAll:
                result.Add(ECommandType.SetPlayModeRepeatAll);
                break;
            case EEVECommand.PlayModeRepeatOne:
                result.Add(ECommandType.SetPlayModeRepeatOne);
                break;
            case EEVECommand.PlayModeShuffle:
                result.Add(ECommandType.SetPlayModeShuffle);
                break;
            case EEVECommand.PlayModeShuffleNoRepeat:
                result.Add(ECommandType.SetPlayModeShuffleNoRepeat);
                break;
            case EEVECommand.PlayModeShuffleRepeatOne:
                result.Add(ECommandType.SetPlayModeRepeatOne);
                break;
            case EEVECommand.PlayPause:
                break;
            case EEVECommand.PlayUrl:
                result.Add(ECommandType.SetAVTransportURI);
                break;
            case EEVECommand.Power:
                break;
            case EEVECommand.Preset1:
                break;
            case EEVECommand.Preset2:
                break;
            case EEVECommand.Preset3:
                break;
            case EEVECommand.Preset4:
                break;
            case EEVECommand.Preset5:
                break;
            case EEVECommand.Preset6:
                break;
            case EEVECommand.PreviousTrack:
                result.Add(ECommandType.PreviousTrack);
                break;
            case EEVECommand.RemoveFavorite:
                break;
            case EEVECommand.RepeatAll:
                break;
            case EEVECommand.RepeatOff:
                break;
            case EEVECommand.RepeatOne:
                break;
            case EEVECommand.ShuffleOff:
                break;
            case EEVECommand.ShuffleOn:
                break;
            case EEVECommand.Stop:
                result.Add(ECommandType.Stop);
                break;
            case EEVECommand.ThumbsDown:
                break;
            case EEVECommand.ThumbsUp:
                break;
            case EEVECommand.Volume:
                result.Add(ECommandType.GetVolume);
                result.Add(ECommandType.SetVolume);
                break;
            case EEVECommand.VolumeDown:
                break;
            case EEVECommand.VolumeUp:
                break;
            case EEVECommand.Browse:
                result.Add(ECommandType.Browse);
                break;
            // PlayerInfo is reported when any one of these five read actions exists; for example,
            // a device with only GetTransportInfo still gets it.
            case EEVECommand.PlayerInfo:
                result.Add(ECommandType.GetPositionInfo);
                result.Add(ECommandType.GetTransportInfo);
                result.Add(ECommandType.GetTransportSettings);
                result.Add(ECommandType.GetMute);
                result.Add(ECommandType.GetVolume);
                break;
            case EEVECommand.PlayerMode:
                result.Add(ECommandType.SetPlayerMode);
                break;
            default:
                break;
        }
        return result;
    }

    /// <summary>
    /// Returns the device itself and every embedded device, at any depth, whose type is
    /// "mediaserver" in any letter case. Matches are keyed by UDN. When a UDN turns up twice, the
    /// first one found in root-then-children depth-first order is kept.
    /// </summary>
    private Dictionary<string, Device> GetServerDeviceInDevice(Device device)
    {
        Dictionary<string, Device> result = new Dictionary<string, Device>();

        // Type.Type holds the short device type that the rest of the class compares against, such
        // as "MediaServer"; lowercasing it makes this test ignore letter case.
        if (device.Type.Type.ToLower() == "mediaserver")
        {
            if (!result.ContainsKey(device.Udn))
            {
                result.Add(device.Udn, device);
            }
        }

        if (device.Devices.Count > 0)
        {
            foreach (var d in device.Devices)
            {
                Dictionary<string, Device> cPlayer = GetServerDeviceInDevice(d);

                foreach (var c in cPlayer)
                {
                    if (!result.ContainsKey(c.Key))
                    {
                        result.Add(c.Key, c.Value);
                    }
                }

            }
        }

        return result;
    }

    /// <summary>
    /// Same walk as GetServerDeviceInDevice, but for type "mediarenderer", compared without regard
    /// to case. A root of another type that embeds a renderer yields just that renderer.
    /// </summary>
    private Dictionary<string, Device> GetPlayerDeviceInDevice(Device device)
    {
        Dictionary<string, Device> result = new Dictionary<string, Device>();

        if (device.Type.Type.ToLower() == "mediarenderer")
        {
            if (!result.ContainsKey(device.Udn))
            {
                result.Add(device.Udn, device);
            }
        }

        if (device.Devices.Count > 0)
        {
            foreach (var d in device.Devices)
            {
                Dictionary<string, Device> cPlayer = GetPlayerDeviceInDevice(d);

                foreach (var c in cPlayer)
                {
                    if (!result.ContainsKey(c.Key))
                    {
                        result.Add(c.Key, c.Value);
                    }
                }

            }
        }

        return result;
    }

    /// <summary>
    /// Fetches the DIDL-Lite description of one object with a BrowseMetadata call on the given
    /// Browse action. It returns the Result text, or "" when the action is null, the call throws or
    /// the reply has no Result. Browse calls it once per item, so a listing of N items costs N+1
    /// action invocations.
    /// </summary>
    private string GetUriMetaData(ServiceAction action, string objectID)
    {
        string result = "";

        if (action != null)
        {

            var argumentsIn = new Dictionary<string, string>();
            argumentsIn["ObjectID"] = objectID;
            argumentsIn["BrowseFlag"] = "BrowseMetadata";
            argumentsIn["StartingIndex"] = "0";
            // In ContentDirectory Browse a RequestedCount of 0 places no limit. With
            // BrowseMetadata only the object named by ObjectID is described anyway.
            argumentsIn["RequestedCount"] = "0";
            argumentsIn["Filter"] = "";
            argumentsIn["SortCriteria"] = "";


            IMap<string, string> actionResult = null;
            try
            {
                // A failing invoke is logged to the console and swallowed, so the item still
                // appears in the listing, with its uri_metadata encoded from "".
                actionResult = action.Invoke(argumentsIn);
                if (actionResult != null)
                {
                    if (actionResult.ContainsKey("Result"))
                    {
                        result = actionResult["Result"];
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        return result;
    }

    /// <summary>
    /// Maps a upnp:class string to the coarse type used in folder_data. The match is exact, so
    /// subclasses fall through: "object.item.videoItem.movie" gives "other", and only the bare
    /// "object.item.videoItem" gives "video".
    /// </summary>
    private string GetItemType(string itemType)
    {
        switch (itemType)
        {
            case "object.item.imageItem.photo": { return "image"; }
            case "object.item.audioItem.musicTrack":
            case "object.itemobject.item.sonos-favorite": { return "audio"; }
            case "object.item.videoItem": { return "video"; }
            case "object.container.storageFolder": { return "folder"; }
            default: return "other";
        }
    }

    private void testEVEUPnPServer()
    {
    }

    private void InitServices()
    {
    }

    public void Thread_Start()
    {
        // Thread_Stop disposes the client, so a start after it makes a new one.
        if (client == null)
            Init();
        // Each call creates a new worker and overwrites oThread. The worker runs thread_procedure,
        // which keeps searching until that worker is told to exit.
        oThread = new syvelinThread(new syvelinThread.PrtProcedure(thread_procedure));
        oThread.Start();
    }

    /// <summary>
    /// Disposing the client stops library discovery, and the exit signal ends the search loop.
    /// </summary>
    public void Thread_Stop()
    {
        // The exit signal goes out before the client is disposed. The worker's loop checks it only
        // inside WaitForExit between searches.
        oThread.Stop();
        client.Dispose();
        // Setting the field to null is what makes the next Thread_Start build a fresh client
        // instead of reusing the disposed one.
        client = null;
    }

    /// <summary>
    /// Starts the library browse, wires the discovery handlers, and then sends one SSDP search per
    /// round until the worker is asked to exit. Discovery calls BrowseAll again after attaching its
    /// handlers, so the library is asked to browse twice at startup.
    /// </summary>
    private void thread_procedure(syvelinThread thread)
    {
        client.BrowseAll();
        //Start Discovery
        Discovery();

        InitServices();

        do
        {
            // A new socket is made for every round. It only sends, and the finally closes it right
            // away, so no replies are read through it.
            UdpClient socket = null;
            try
            {

                socket = new UdpClient();

                // MX 3: devices spread their replies over up to 3 seconds.
                byte[] request = System.Text.Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nMAN: \"ssdp:discover\"\r\nMX: 3\r\nST: ssdp:all\r\n\r\n");
                socket.Send(request, request.Length, new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900));

            }
            catch (Exception ex)
            {
                Console.WriteLine("Ex in send multicast ssdp" + ex.Message);
            }
            finally
            {
                if (socket != null)
                {
                    socket.Close();
                    socket = null;
                }
            }
            // A true result ends the loop; a false one sends the next search. Exit therefore takes
            // effect only here, between searches, never in the middle of a send.
            if (thread.WaitForExit(5000))
                break;

        } while (true);



    }


    void OnBrowseRequestFinished(IAsyncResult asyncResult)
    {
    }

    /// <summary>
    /// True only when value equals the name that ECommandTypeToString gives for type, compared
    /// exactly and case-sensitively. Null, empty or whitespace values give false. Types with no
    /// mapping give "", and no action name can then match them.
    /// </summary>
    public static bool isEqual(string value, ECommandType type)
    {
        if (string.IsNullOrWhiteSpace(value) || string.IsNullOrEmpty(value))
        {
            return false;
        }
        else
        {
            return ECommandTypeToString(type) == value;
        }
    }

    /// <summary>
    /// Gives the UPnP action or state variable name for a command type. The name is used for action
    /// lookup, for the subscriptions in States and as the commandtype field of Execute's replies.
    /// Several types share one name: every SetPlayMode type and SetPlayerMode give "SetPlayMode",
    /// and NowPlaying and GetPositionInfo both give "GetPositionInfo". Types with no case, or with
    /// an empty case, give "".
    /// </summary>
    public static string ECommandTypeToString(ECommandType type)
    {
        string result = "";

        switch (type)
        {

            case ECommandType.GetLoudness:
                result = "GetLoudness";
                break;
            case ECommandType.GetMute:
                result = "GetMute";
                break;
            case ECommandType.GetTreble:
                result = "GetTreble";
                break;
            case ECommandType.GetBass:
                result = "GetBass";
                break;
            case ECommandType.GetVolume:
                result = "GetVolume";
                break;
            // The track-skipping actions are named "Next" and "Previous", not NextTrack and
            // PreviousTrack, so these two cases differ from their enum names.
            case ECommandType.NextTrack:
                result = "Next";
                break;
            case ECommandType.Pause:
                result = "Pause";
                break;
            case ECommandType.Play:
                result = "Play";
                break;
            case ECommandType.PreviousTrack:
                result = "Previous";
                break;
            case ECommandType.SetAVTransportURI:
                result = "SetAVTransportURI";
                break;
            case ECommandType.SetBass:
                result = "SetBass";
                break;
            case ECommandType.SetLoudness:
                result = "SetLoudness";
                break;
            case ECommandType.SetMute:
                result = "SetMute";
                break;
            case ECommandType.SetTreble:
                result = "SetTreble";
                break;
            case ECommandType.SetVolume:
                result = "SetVolume";
                break;
            case ECommandType.Stop:
                result = "Stop";
                break;
            case ECommandType.LastChange:
                result = "LastChange";
                break;
            case ECommandType.Seek:
                result = "Seek";
                break;
            // Name and Info map to zone actions, so only devices that expose GetZoneAttributes or
            // GetZoneInfo can answer them. Execute's replies for these two commands carry the
            // mapped names as commandtype.
            case ECommandType.Name:
                result = "GetZoneAttributes";
                break;
            case ECommandType.Info:
                result = "GetZoneInfo";
                break;
            case ECommandType.NowPlaying:
                result = "GetPositionInfo";
                break;
            case ECommandType.SetPlayModeNormal:
            case ECommandType.SetPlayModeRepeatAll:
            case ECommandType.SetPlayModeRepeatOne:
            case ECommandType.SetPlayModeShuffleNoRepeat:
            case ECommandType.SetPlayModeShuffle:
            case ECommandType.SetPlayModeShuffleRepeatOne:
                result = "SetPlayMode";
                break;
            case ECommandType.FooChanged:
                result = "FooChanged";
                break;
            case ECommandType.Browse:
                result = "Browse";
                break;
            case ECommandType.GetPositionInfo:
                result = "GetPositionInfo";
                break;
            case ECommandType.GetTransportInfo:
                result = "GetTransportInfo";
                break;
            case ECommandType.GetTransportSettings:
                result = "GetTransportSettings";
                break;
            case ECommandType.SetPlayerMode:
                result = "SetPlayMode";
                break;
            case ECommandType.Unknown:
                break;
            case ECommandType.SetZone:
                break;
            case ECommandType.Sources:
                break;
            case ECommandType.Presets:
                break;
            case ECommandType.GetRadio:
                break;
            default:
                break;
        }

        return result;
    }

    /// <summary>
    /// Builds a new merged dictionary under _devicesLock, with _devices first and then
    /// _boseDevices, so callers can enumerate it while discovery keeps changing the tables. Add
    /// would throw on a UDN present in both tables, which DeviceAdded never produces. The Device
    /// objects are the same references the tables hold.
    /// </summary>
    public Dictionary<string, Device> GetDevices()
    {
        Dictionary<string, Device> result = new Dictionary<string, Device>();

        lock (_devicesLock)
        {
            // Iterating Keys and then calling TryGetValue under the same lock always finds the
            // entry, since no other thread can remove it in between.
            foreach (var d in _devices.Keys)
            {
                Device a = null;
                if (_devices.TryGetValue(d, out a))
                {
                    result.Add(d, a);
                }
            }

            foreach (var d in _boseDevices.Keys)
            {
                Device a = null;
                if (_boseDevices.TryGetValue(d, out a))
                {
                    result.Add(d, a);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Takes the host part of the first service's control URL as the device address. Returns ""
    /// when the root device has no services or when reading the URL throws. Services of embedded
    /// devices are not consulted.
    /// </summary>
    public static string GetDeviceIP(Device device)
    {
        string result = "";

        try
        {
            if (device.Services.Count > 0)
            {
                // Host gives only the name or address part of the URL, without scheme, port or
                // path.
                result = device.Services[0].ControlUrl.Host;
            }
        }
        catch (Exception)
        {


        }

        return result;
    }

    public void CreateWebSocketListner(string ip, ushort port)
    {
    }

    /// <summary>
    /// Runs one command on the device with the given UDN and reports whether it was sent;
    /// jsonResponse stays "" unless the case builds a reply. Each UPnP case follows the same steps:
    /// GetDeviceByUDN, GetServiceAction by the mapped name, argument filling with InstanceID
    /// defaulting to "0" and Channel to "Master", then Invoke. An unknown UDN, or a device lacking
    /// the action, leaves result false. udn must not be null, since the ContainsKey test below runs
    /// outside any try.
    /// </summary>
    public bool Execute(string udn, ECommandType commandType, out string jsonResponse, Dictionary<string, string> parameters = null)
    {
        jsonResponse = "";
        bool result = false;

        // Devices kept in _boseDevices are routed to msBoseService instead of UPnP actions, and
        // that service's error text is not passed back. result is true once the action (or the
        // key message) has been sent.
        if (!_boseDevices.ContainsKey(udn))
        {
            try
            {
                // Each case keeps its own device, action and argument variables in a braced block,
                // so names such as device and argumentsIn can repeat from case to case.
                switch (commandType)
                {

                    // Reads CurrentBass from the reply. Example: CurrentBass "5" gives
                    // {commandtype : "GetBass", value : "5"}, with unquoted keys. A reply without
                    // CurrentBass gives an empty value.
                    case ECommandType.GetBass:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    // The 2 is only an initial capacity. Cases that add three or
                                    // more arguments, such as SetLoudness or SetAVTransportURI,
                                    // still work because the dictionary grows.
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }

                                    // If Invoke throws, control jumps to the outer catch before
                                    // result is set, so the method returns false with jsonResponse
                                    // "". This holds for every case that invokes outside an inner
                                    // try.
                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                    string value = "";
                                    actionResult.TryGetValue("CurrentBass", out value);
                                    jsonResponse = "{commandtype : \"" + ECommandTypeToString(commandType) + "\", value : \"" + value + "\"}";

                                }
                            }
                        }
                        break;
                    case ECommandType.SetBass:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }
                                    // A missing required argument ends the case: this break leaves
                                    // the switch itself, not just the if, so Invoke is skipped and
                                    // result stays false. The same pattern guards DesiredLoudness,
                                    // DesiredMute, DesiredVolume, DesiredTreble, Unit, Target and
                                    // NewPlayMode below.
                                    if ((parameters != null) && parameters.ContainsKey("DesiredBass"))
                                    {
                                        argumentsIn["DesiredBass"] = parameters["DesiredBass"];
                                    }
                                    else
                                    {
                                        break;
                                    }

                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                }
                            }
                        }
                        break;
                    // Loudness, mute and volume take a Channel argument defaulting to "Master",
                    // while bass and treble are sent with InstanceID only.
                    case ECommandType.GetLoudness:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }
                                    // A caller-supplied Channel is forwarded unchanged; which
                                    // channel names are valid is left to the device.
                                    if ((parameters != null) && parameters.ContainsKey("Channel"))
                                    {
                                        argumentsIn["Channel"] = parameters["Channel"];
                                    }
                                    else
                                    {
                                        argumentsIn["Channel"] = "Master";
                                    }



                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                    string value = "";
                                    actionResult.TryGetValue("CurrentLoudness", out value);
                                    jsonResponse = "{commandtype : \"" + ECommandTypeToString(commandType) + "\", value : \"" + value + "\"}";
                                }
                            }
                        }
                        break;
                    case ECommandType.SetLoudness:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }
                                    if ((parameters != null) && parameters.ContainsKey("Channel"))
                                    {
                                        argumentsIn["Channel"] = parameters["Channel"];
                                    }
                                    else
                                    {
                                        argumentsIn["Channel"] = "Master";
                                    }
                                    if ((parameters != null) && parameters.ContainsKey("DesiredLoudness"))
                                    {
                                        argumentsIn["DesiredLoudness"] = parameters["DesiredLoudness"];
                                    }
                                    else
                                    {
                                        break;
                                    }



                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                }
                            }
                        }
                        break;
                    case ECommandType.GetMute:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }
                                    if ((parameters != null) && parameters.ContainsKey("Channel"))
                                    {
                                        argumentsIn["Channel"] = parameters["Channel"];
                                    }
                                    else
                                    {
                                        argumentsIn["Channel"] = "Master";
                                    }

                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;
                                    string value = "";
                                    actionResult.TryGetValue("CurrentMute", out value);
                                    // Example: CurrentMute "0" gives {"commandtype" : "GetMute",
                                    // "value" : "0"}. This case and GetVolume quote their keys,
                                    // unlike the bass, treble and loudness replies.
                                    jsonResponse = "{\"commandtype\" : \"" + ECommandTypeToString(commandType) + "\", \"value\" : \"" + value + "\"}";
                                }

                            }

                        }
                        break;
                    case ECommandType.SetMute:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }
                                    if ((parameters != null) && parameters.ContainsKey("Channel"))
                                    {
                                        argumentsIn["Channel"] = parameters["Channel"];
                                    }
                                    else
                                    {
                                        argumentsIn["Channel"] = "Master";
                                    }
                                    if ((parameters != null) && parameters.ContainsKey("DesiredMute"))
                                    {
                                        // Devices whose manufacturer text contains the checked
                                        // substring get DesiredMute unchanged. For every other
                                        // device, "true" in any letter case becomes "1" and any
                                        // other value becomes "0". Callers therefore send "true"
                                        // or "false", because a value of "1" becomes "0" for those
                                        // devices.
                                        if (device.Manufacturer.ToLower().Contains("sonos"))
                                        {
                                            argumentsIn["DesiredMute"] = parameters["DesiredMute"];
                                        }
                                        else
                                        {
                                            argumentsIn["DesiredMute"] = parameters["DesiredMute"].ToLower() == "true" ? "1" : "0";
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }

                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;


                                }
                            }
                        }
                        break;
                    case ECommandType.GetVolume:
                        {
                            var device = GetDeviceByUDN(udn);

                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }
                                    if ((parameters != null) && parameters.ContainsKey("Channel"))
                                    {
                                        argumentsIn["Channel"] = parameters["Channel"];
                                    }
                                    else
                                    {
                                        argumentsIn["Channel"] = "Master";
                                    }
                                    // Example: CurrentVolume "25" yields {"commandtype" :
                                    // "GetVolume", "value" : "25"}. Only the channel requested
                                    // (Master by default) is read.
                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;
                                    string value = "";
                                    actionResult.TryGetValue("CurrentVolume", out value);
                                    jsonResponse = "{\"commandtype\" : \"" + ECommandTypeToString(commandType) + "\", \"value\" : \"" + value + "\"}";
                                }

                            }
                        }
                        break;
                    case ECommandType.SetVolume:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }
                                    if ((parameters != null) && parameters.ContainsKey("Channel"))
                                    {
                                        argumentsIn["Channel"] = parameters["Channel"];
                                    }
                                    else
                                    {
                                        argumentsIn["Channel"] = "Master";
                                    }
                                    // DesiredVolume is forwarded as given, as text, with no range
                                    // check or number parsing here.
                                    if ((parameters != null) && parameters.ContainsKey("DesiredVolume"))
                                    {
                                        argumentsIn["DesiredVolume"] = parameters["DesiredVolume"];
                                    }
                                    else
                                    {
                                        break;
                                    }

                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                }
                            }
                        }
                        break;
                    case ECommandType.GetTreble:
                        {

                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }

                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                    string value = "";
                                    actionResult.TryGetValue("CurrentTreble", out value);
                                    jsonResponse = "{commandtype : \"" + ECommandTypeToString(commandType) + "\", value : \"" + value + "\"}";
                                }
                            }
                        }
                        break;
                    case ECommandType.SetTreble:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }
                                    if ((parameters != null) && parameters.ContainsKey("DesiredTreble"))
                                    {
                                        argumentsIn["DesiredTreble"] = parameters["DesiredTreble"];
                                    }
                                    else
                                    {
                                        break;
                                    }

                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                }
                            }
                        }
                        break;
                    case ECommandType.Info:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    // Invoked with no arguments at all. The six reply fields are
                                    // copied into the reply text, and any that the device leaves
                                    // out appear as empty strings.
                                    var argumentsIn = new Dictionary<string, string>(2);


                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;
                                    string displaySoftwareVersion = "";
                                    actionResult.TryGetValue("DisplaySoftwareVersion", out displaySoftwareVersion);
                                    string serialNumber = "";
                                    actionResult.TryGetValue("SerialNumber", out serialNumber);
                                    string softwareVersion = "";
                                    actionResult.TryGetValue("SoftwareVersion", out softwareVersion);
                                    string hardwareVersion = "";
                                    actionResult.TryGetValue("HardwareVersion", out hardwareVersion);
                                    string ipAddress = "";
                                    actionResult.TryGetValue("IPAddress", out ipAddress);
                                    string macAddress = "";
                                    actionResult.TryGetValue("MACAddress", out macAddress);

                                    // The reply keys are unquoted, and IPAddress and MACAddress
                                    // keep the capitalization of the action's own output names.
                                    jsonResponse = "{commandtype : \"" + ECommandTypeToString(commandType) + "\", " +
                                        "displaySoftwareVersion : \"" + displaySoftwareVersion + "\", " +
                                        "serialNumber : \"" + serialNumber + "\", " +
                                        "softwareVersion : \"" + softwareVersion + "\", " +
                                        "hardwareVersion : \"" + hardwareVersion + "\", " +
                                        "IPAddress : \"" + ipAddress + "\", " +
                                        "MACAddress : \"" + macAddress + "\"}";

                                }
                            }
                        }
                        break;
                    case ECommandType.Name:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);


                                    // Also invoked with no arguments. The reply uses '=' between
                                    // keys and values and names the mapped action, e.g.
                                    // {commandtype = "GetZoneAttributes", value = "Kitchen"}.
                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;
                                    string value = "";
                                    actionResult.TryGetValue("CurrentZoneName", out value);
                                    jsonResponse = "{commandtype = \"" + ECommandTypeToString(commandType) + "\", value = \"" + value + "\"}";
                                }
                            }
                        }
                        break;


                    // Next, Previous, Pause and Stop need only InstanceID. Their replies are not
                    // read, so jsonResponse stays "" and only result reports success.
                    case ECommandType.NextTrack:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }

                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                }
                            }
                        }
                        break;
                    case ECommandType.PreviousTrack:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);

                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }
                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;
                                }
                            }
                        }
                        break;
                    // Resolves to the same GetPositionInfo action as the GetPositionInfo case but
                    // returns a shorter reply: title, creator and duration from the TrackMetaData
                    // DIDL item, plus RelTime.
                    case ECommandType.NowPlaying:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }

                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                    string artist = "";
                                    string duration = "";

                                    string metaData = "";
                                    string RelTime = "";
                                    actionResult.TryGetValue("TrackMetaData", out metaData);
                                    actionResult.TryGetValue("RelTime", out RelTime);

                                    // When TrackMetaData and RelTime are both empty, no reply is
                                    // built: result is still true, but jsonResponse stays "".
                                    if (!string.IsNullOrEmpty(metaData) || !string.IsNullOrEmpty(RelTime))
                                    {
                                        NanoXMLDocument document = msXMLUtility.xmlToNanoXMLDocument(metaData);
                                        string name = "";
                                        try
                                        {
                                            // Each lookup has its own catch, so a missing
                                            // dc:title, dc:creator or res element leaves only that
                                            // field empty and the rest of the reply is still
                                            // built.
                                            name = document.RootNode["item"]["dc:title"].Value;
                                        }
                                        catch { }

                                        string artistName = "";
                                        try
                                        {
                                            artistName = document.RootNode["item"]["dc:creator"].Value;
                                        }
                                        catch { }
                                        try
                                        {
                                            // duration comes from the res element's duration
                                            // attribute, for example "0:03:25" in H:MM:SS form. It
                                            // stays empty when res has no such attribute.
                                            var attributes = document.RootNode["item"]["res"].Attributes.ToList();

                                            foreach (var a in attributes)
                                            {
                                                if (a.Name == "duration")
                                                {
                                                    duration = a.Value;
                                                }
                                            }
                                        }
                                        catch { }

                                        // Example: {commandtype : "GetPositionInfo", title :
                                        // "Song", creator : "Band", duration : "0:03:25", rel_time
                                        // : "0:01:10"}. The commandtype is the mapped action name,
                                        // not "NowPlaying".
                                        jsonResponse = "{commandtype : \"" + ECommandTypeToString(commandType) + "\", title : \"" + name + "\", creator : \"" + artistName + "\", duration : \"" + duration + "\", rel_time : \"" + RelTime + "\"}";
                                    }
                                }
                            }
                        }
                        break;
                    case ECommandType.Pause:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);

                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }

                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                }
                            }
                        }
                        break;
                    // Speed defaults to "1", normal playback speed; a caller may pass another
                    // Speed, which is forwarded unchanged.
                    case ECommandType.Play:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }
                                    if ((parameters != null) && parameters.ContainsKey("Speed"))
                                    {
                                        argumentsIn["Speed"] = parameters["Speed"];
                                    }
                                    else
                                    {
                                        argumentsIn["Speed"] = "1";
                                    }

                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                }
                            }
                        }
                        break;
                    // Seek needs both Unit and Target from the caller, for example Unit "REL_TIME"
                    // with Target "0:01:30". If either is missing, the call is skipped.
                    case ECommandType.Seek:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }
                                    if ((parameters != null) && parameters.ContainsKey("Unit"))
                                    {
                                        argumentsIn["Unit"] = parameters["Unit"];
                                    }
                                    else
                                    {
                                        break;
                                    }
                                    if ((parameters != null) && parameters.ContainsKey("Target"))
                                    {
                                        argumentsIn["Target"] = parameters["Target"];
                                    }
                                    else
                                    {
                                        break;
                                    }

                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                }
                            }
                        }
                        break;
                    // Sets the URI and its metadata and then, unless autoplay says otherwise,
                    // starts playback with a second Execute call.
                    case ECommandType.SetAVTransportURI:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }
                                    if ((parameters != null) && parameters.ContainsKey("CurrentURI"))
                                    {
                                        argumentsIn["CurrentURI"] = parameters["CurrentURI"];
                                    }
                                    else
                                    {
                                        // Missing CurrentURI and CurrentURIMetaData are sent as
                                        // empty strings rather than skipping the call, unlike the
                                        // required arguments in other cases.
                                        argumentsIn["CurrentURI"] = "";
                                    }
                                    if ((parameters != null) && parameters.ContainsKey("CurrentURIMetaData"))
                                    {
                                        argumentsIn["CurrentURIMetaData"] = parameters["CurrentURIMetaData"];
                                    }
                                    else
                                    {
                                        argumentsIn["CurrentURIMetaData"] = "";
                                    }

                                    bool autoplay = true;
                                    if ((parameters != null) && parameters.ContainsKey("autoplay"))
                                    {
                                        // TryParse accepts "true" and "false" in any letter case.
                                        // Any other text fails and sets autoplay to false, so
                                        // "yes" or "1" suppresses the follow-up Play.
                                        Boolean.TryParse(parameters["autoplay"], out autoplay);
                                    }

                                    // This inner catch swallows a failed SetAVTransportURI or a
                                    // failure in the follow-up, so result stays as last set and
                                    // the outer catch is never reached from here.
                                    try
                                    {
                                        var actionResult = action.Invoke(argumentsIn);
                                        result = true;

                                        // Play is sent 500 ms after the URI is accepted, and the
                                        // sleep blocks the calling thread for that time.
                                        System.Threading.Thread.Sleep(500);



                                        if (autoplay)
                                        {
                                            string playResponse;
                                            // The nested call passes no parameters, so Play goes
                                            // out with InstanceID "0" and Speed "1" whatever the
                                            // caller sent. Its return value and reply are
                                            // discarded, so result stays true even if Play is not
                                            // sent.
                                            Execute(device.Udn, ECommandType.Play, out playResponse);
                                        }
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                            }
                        }
                        break;
                    case ECommandType.SetZone:
                        break;
                    case ECommandType.Sources:
                        break;
                    case ECommandType.Stop:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }

                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                }
                            }
                        }
                        break;
                    // Each fixed play-mode case sends its own NewPlayMode constant to the shared
                    // SetPlayMode action. The values used are "NORMAL", "REPEAT_ALL",
                    // "REPEAT_ONE", "SHUFFLE_NOREPEAT", "SHUFFLE" and "SHUFFLE_REPEAT_ONE".
                    case ECommandType.SetPlayModeNormal:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }
                                    argumentsIn["NewPlayMode"] = "NORMAL";

                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                }
                            }
                        }
                        break;
                    case ECommandType.SetPlayModeRepeatAll:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }
                                    argumentsIn["NewPlayMode"] = "REPEAT_ALL";

                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                }
                            }
                        }
                        break;
                    case ECommandType.SetPlayModeRepeatOne:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }
                                    argumentsIn["NewPlayMode"] = "REPEAT_ONE";

                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                }
                            }
                        }
                        break;
                    case ECommandType.SetPlayModeShuffleNoRepeat:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }
                                    argumentsIn["NewPlayMode"] = "SHUFFLE_NOREPEAT";

                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                }
                            }
                        }
                        break;
                    case ECommandType.SetPlayModeShuffle:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }
                                    argumentsIn["NewPlayMode"] = "SHUFFLE";

                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                }
                            }
                        }
                        break;
                    // Lists the direct children of ObjectID as a JSON array. Without ObjectID
                    // nothing is invoked, result stays false, and jsonResponse stays "" rather
                    // than "[]".
                    case ECommandType.Browse:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("ObjectID"))
                                    {
                                        argumentsIn["ObjectID"] = parameters["ObjectID"];
                                        argumentsIn["BrowseFlag"] = "BrowseDirectChildren";
                                        argumentsIn["StartingIndex"] = "0";
                                        // RequestedCount "0" asks for all children in one call,
                                        // starting at index 0. There is no paging, so a large
                                        // folder comes back in a single reply.
                                        argumentsIn["RequestedCount"] = "0";
                                        argumentsIn["Filter"] = "";
                                        argumentsIn["SortCriteria"] = "";

                                        IMap<string, string> actionResult = null;
                                        try
                                        {
                                            // A failed Invoke is caught here, so result stays
                                            // false, yet the code below still runs and the method
                                            // returns "[]".
                                            actionResult = action.Invoke(argumentsIn);
                                            result = true;
                                        }
                                        catch (Exception e)
                                        {
                                            Console.WriteLine(e.Message);
                                        }


                                        // From here on the reply is at least "[]", whatever the
                                        // action returned.
                                        jsonResponse = "[";
                                        if (actionResult != null)
                                        {
                                            if (actionResult.ContainsKey("Result"))
                                            {
                                                string xmlResponse = actionResult["Result"];
                                                // The Result DIDL-Lite text is parsed only if it
                                                // passes msXMLUtility.IsValidXhtml. Otherwise the
                                                // reply is "[]" while result is true.
                                                if (!string.IsNullOrEmpty(xmlResponse) && msXMLUtility.IsValidXhtml(xmlResponse))
                                                {
                                                    NanoXMLDocument document = msXMLUtility.xmlToNanoXMLDocument(xmlResponse);
                                                    if (document != null)
                                                    {
                                                        // Each child of the DIDL-Lite root should be a
                                                        // container or an item. Other element names leave
                                                        // type empty, and the check further down drops the
                                                        // entry.
                                                        foreach (NanoXMLNode node in document.RootNode.SubNodes)
                                                        {
                                                            string name = "";
                                                            string id = "";
                                                            string parentID = "";
                                                            string type = "";
                                                            string folderData = "";

                                                            try
                                                            {
                                                                var title = node["dc:title"];
                                                                if (title != null)
                                                                {
                                                                    // Titles arrive HTML-encoded inside the DIDL-Lite
                                                                    // text (for example "&amp;" for "&"), so they are
                                                                    // decoded before being placed in JSON. Quotes in the
                                                                    // decoded text are not escaped here.
                                                                    name = System.Net.WebUtility.HtmlDecode(title.Value);
                                                                }
                                                            }
                                                            catch { }

                                                            // id and parentID come from attributes matched
                                                            // without regard to letter case, so "ID" and
                                                            // "parentID" are both recognized.
                                                            foreach (NanoXMLAttribute attribute in node.Attributes)
                                                            {
                                                                switch (attribute.Name.ToLower())
                                                                {
                                                                    case "id":
                                                                        {
                                                                            id = attribute.Value; break;
                                                                        }
                                                                    case "parentid":
                                                                        {
                                                                            parentID = attribute.Value; break;
                                                                        }
                                                                }
                                                            }

                                                            // The element name is lowercased, so "Container" and
                                                            // "container" both count as folders. Containers get
                                                            // no folder_data.
                                                            switch (node.Name.ToLower())
                                                            {

                                                                case "container":
                                                                    {
                                                                        type = "folder"; break;
                                                                    }
                                                                case "item":
                                                                    {
                                                                        string artist = "";
                                                                        string genre = "";
                                                                        string album = "";
                                                                        string duration = "";
                                                                        string itemURI = "";
                                                                        string artURI = "";
                                                                        string itemFolderType = "";
                                                                        string description = "";
                                                                        string longDescription = "";
                                                                        string resolution = "";
                                                                        // Each item triggers a second call, BrowseMetadata
                                                                        // through GetUriMetaData, for its own description.
                                                                        // That text is later base64-encoded into
                                                                        // uri_metadata.
                                                                        string uriMetaData = this.GetUriMetaData(action, id);
                                                                        type = "item";

                                                                        try
                                                                        {
                                                                            // Missing or unrecognized upnp:class values leave
                                                                            // itemFolderType "" or "other"; see GetItemType for
                                                                            // the exact-match rule.
                                                                            itemFolderType = GetItemType(node["upnp:class"].Value);
                                                                        }
                                                                        catch { }
                                                                        try
                                                                        {
                                                                            artist = System.Net.WebUtility.HtmlDecode(node["upnp:artist"].Value);
                                                                        }
                                                                        catch { }
                                                                        try
                                                                        {
                                                                            genre = System.Net.WebUtility.HtmlDecode(node["upnp:genre"].Value);
                                                                        }
                                                                        catch { }
                                                                        try
                                                                        {
                                                                            album = System.Net.WebUtility.HtmlDecode(node["upnp:album"].Value);
                                                                        }
                                                                        catch { }
                                                                        try
                                                                        {

                                                                            // duration and resolution come from attributes of
                                                                            // the res element, and itemURI from its text.
                                                                            // resolution, description and longDescription are
                                                                            // read but are not placed into folder_data.
                                                                            foreach (NanoXMLAttribute attribute in node["res"].Attributes)
                                                                            {
                                                                                if (attribute.Name == "duration")
                                                                                {
                                                                                    duration = attribute.Value;
                                                                                }

                                                                                if (attribute.Name == "resolution")
                                                                                {
                                                                                    resolution = attribute.Value;
                                                                                }
                                                                            }

                                                                            try
                                                                            {
                                                                                itemURI = node["res"].Value;
                                                                            }
                                                                            catch { }

                                                                        }
                                                                        catch { }
                                                                        try
                                                                        {
                                                                            artURI = node["upnp:albumArtURI"].Value;
                                                                        }
                                                                        catch { }
                                                                        try
                                                                        {
                                                                            description = System.Net.WebUtility.HtmlDecode(node["dc:description"].Value);
                                                                        }
                                                                        catch { }
                                                                        try
                                                                        {
                                                                            longDescription = System.Net.WebUtility.HtmlDecode(node["upnp:longDescription"].Value);
                                                                        }
                                                                        catch { }
                                                                        // folder_data is JSON text stored inside a JSON
                                                                        // string value, so its quotes are written as
                                                                        // backslash-quote: each \\\" in this source emits
                                                                        // the two characters \". uri_metadata is base64, so
                                                                        // the DIDL markup inside it needs no escaping.
                                                                        folderData = "{\\\"item_folder_type\\\":\\\"" + itemFolderType + "\\\"," +
                                                                                "\\\"artist\\\":\\\"" + artist + "\\\"," +
                                                                                "\\\"genre\\\":\\\"" + genre + "\\\"," +
                                                                                "\\\"album\\\":\\\"" + album + "\\\"," +
                                                                                "\\\"duration\\\":\\\"" + duration + "\\\"," +
                                                                                "\\\"item_uri\\\":\\\"" + itemURI + "\\\"," +
                                                                                "\\\"album_art_uri\\\":\\\"" + artURI + "\\\"," +
                                                                                "\\\"uri_metadata\\\":\\\"" + LogicDataTunnelProtocol.EncodeBase64(uriMetaData) + "\\\"}";
                                                                        break;
                                                                    }
                                                            }


                                                            // An entry is kept only when name, id, parentID and
                                                            // type are all non-empty, so an untitled node, or
                                                            // one without a parentID attribute, is left out of
                                                            // the listing.
                                                            if (
                                                                    !string.IsNullOrEmpty(name) &&
                                                                    !string.IsNullOrEmpty(id) &&
                                                                    !string.IsNullOrEmpty(parentID) &&
                                                                    !string.IsNullOrEmpty(type)
                                                                )
                                                            {
                                                                // Each kept entry ends with a comma; the trim after
                                                                // the loop removes the last one.
                                                                jsonResponse +=
                                                                        "{\"name\":\"" + name + "\"," +
                                                                        "\"id\":\"" + id + "\"," +
                                                                        "\"parent_id\":\"" + parentID + "\"," +
                                                                        "\"item_type\":\"" + type + "\"," +
                                                                        "\"folder_data\":\"" + folderData + "\"},";
                                                            }

                                                        }
                                                    }

                                                }
                                            }
                                        }

                                        // Trims the trailing comma left by the last entry.
                                        // Example: two kept entries give [{...},{...}], and none
                                        // gives [].
                                        if (jsonResponse != "[")
                                        {
                                            jsonResponse = jsonResponse.Substring(0, jsonResponse.Length - 1);
                                        }
                                        jsonResponse += "]";

                                    }
                                }
                            }
                        }
                        break;
                    // Returns position data as a value array of one-key objects, e.g.
                    // [{"track":"1"},{"trackDuration":"0:03:25"},...,{"albumArtURI":"Unknown"}].
                    // Any field that stays empty is reported as "Unknown".
                    case ECommandType.GetPositionInfo:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }

                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                    string track = "";
                                    string trackDuration = "";
                                    string trackMetaData = "";
                                    string trackName = "";
                                    string trackArtist = "";
                                    string trackURI = "";
                                    string relTime = "";
                                    string absTime = "";
                                    string relCount = "";
                                    string absCount = "";
                                    string albumArtURI = "";

                                    // Each TryGetValue replaces the "" initializer. A key the
                                    // reply lacks leaves whatever TryGetValue sets, and the
                                    // "Unknown" substitution further down treats null and empty
                                    // alike.
                                    actionResult.TryGetValue("Track", out track);
                                    actionResult.TryGetValue("TrackDuration", out trackDuration);
                                    actionResult.TryGetValue("TrackMetaData", out trackMetaData);
                                    actionResult.TryGetValue("TrackURI", out trackURI);
                                    actionResult.TryGetValue("RelTime", out relTime);
                                    actionResult.TryGetValue("AbsTime", out absTime);
                                    actionResult.TryGetValue("RelCount", out relCount);
                                    actionResult.TryGetValue("AbsCount", out absCount);



                                    // Track name, artist and album art come from the TrackMetaData
                                    // DIDL text. When that text is empty or not valid markup,
                                    // those three end up as "Unknown". A parse exception is
                                    // logged, and the reply is still built.
                                    if (!string.IsNullOrEmpty(trackMetaData))
                                    {
                                        try
                                        {
                                            if (!string.IsNullOrEmpty(trackMetaData) && msXMLUtility.IsValidXhtml(trackMetaData))
                                            {
                                                NanoXMLDocument document = msXMLUtility.xmlToNanoXMLDocument(trackMetaData);
                                                if (document != null)
                                                {
                                                    // Every child of the root is scanned, so with
                                                    // several children the last one that has dc:title
                                                    // sets trackName. albumArtURI is set HTML-decoded
                                                    // for any child and then, for item children, set
                                                    // again from the raw text.
                                                    foreach (NanoXMLNode node in document.RootNode.SubNodes)
                                                    {
                                                        try
                                                        {
                                                            var title = node["dc:title"];
                                                            if (title != null)
                                                            {
                                                                trackName = System.Net.WebUtility.HtmlDecode(title.Value);
                                                            }
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            var art = node["upnp:albumArtURI"];
                                                            if (art != null)
                                                            {
                                                                albumArtURI = System.Net.WebUtility.HtmlDecode(art.Value);
                                                            }
                                                        }
                                                        catch { }

                                                        switch (node.Name.ToLower())
                                                        {
                                                            case "item":
                                                                {
                                                                    string artist = "";
                                                                    string genre = "";
                                                                    string album = "";
                                                                    string duration = "";
                                                                    string itemURI = "";
                                                                    string artURI = "";
                                                                    string itemFolderType = "";
                                                                    string description = "";
                                                                    string longDescription = "";
                                                                    string resolution = "";


                                                                    try
                                                                    {
                                                                        trackArtist = GetItemType(node["upnp:class"].Value);
                                                                    }
                                                                    catch { }
                                                                    try
                                                                    {
                                                                        trackArtist = System.Net.WebUtility.HtmlDecode(node["dc:creator"].Value);
                                                                    }
                                                                    catch { }
                                                                    try
                                                                    {
                                                                        genre = System.Net.WebUtility.HtmlDecode(node["upnp:genre"].Value);
                                                                    }
                                                                    catch { }
                                                                    try
                                                                    {
                                                                        album = System.Net.WebUtility.HtmlDecode(node["upnp:album"].Value);
                                                                    }
                                                                    catch { }
                                                                    try
                                                                    {

                                                                        foreach (NanoXMLAttribute attribute in node["res"].Attributes)
                                                                        {
                                                                            if (attribute.Name == "duration")
                                                                            {
                                                                                duration = attribute.Value;
                                                                            }

                                                                            if (attribute.Name == "resolution")
                                                                            {
                                                                                resolution = attribute.Value;
                                                                            }
                                                                        }

                                                                        try
                                                                        {
                                                                            itemURI = node["res"].Value;
                                                                        }
                                                                        catch { }

                                                                    }
                                                                    catch { }
                                                                    try
                                                                    {
                                                                        albumArtURI = node["upnp:albumArtURI"].Value;
                                                                    }
                                                                    catch { }
                                                                    try
                                                                    {
                                                                        description = System.Net.WebUtility.HtmlDecode(node["dc:description"].Value);
                                                                    }
                                                                    catch { }
                                                                    try
                                                                    {
                                                                        longDescription = System.Net.WebUtility.HtmlDecode(node["upnp:longDescription"].Value);
                                                                    }
                                                                    catch { }
                                                                    break;
                                                                }
                                                        }

                                                    }
                                                }

                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            Console.WriteLine(e.Message);
                                        }



                                    }
                                    // Substitutes "Unknown" for each empty field before the reply
                                    // is built, so consumers never see an empty value.
                                    // trackMetaData itself is not part of the reply.
                                    track = string.IsNullOrEmpty(track) ? "Unknown" : track;
                                    trackDuration = string.IsNullOrEmpty(trackDuration) ? "Unknown" : trackDuration;
                                    trackName = string.IsNullOrEmpty(trackName) ? "Unknown" : trackName;
                                    trackArtist = string.IsNullOrEmpty(trackArtist) ? "Unknown" : trackArtist;
                                    trackURI = string.IsNullOrEmpty(trackURI) ? "Unknown" : trackURI;
                                    relTime = string.IsNullOrEmpty(relTime) ? "Unknown" : relTime;
                                    absTime = string.IsNullOrEmpty(absTime) ? "Unknown" : absTime;
                                    relCount = string.IsNullOrEmpty(relCount) ? "Unknown" : relCount;
                                    trackArtist = string.IsNullOrEmpty(trackArtist) ? "Unknown" : trackArtist;
                                    absTime = string.IsNullOrEmpty(absTime) ? "Unknown" : absTime;
                                    albumArtURI = string.IsNullOrEmpty(albumArtURI) ? "Unknown" : albumArtURI;

                                    string positionInfoValue = "";

                                    // Each field becomes its own one-key object, joined with
                                    // leading commas, so the value array always has nine entries
                                    // in this order.
                                    positionInfoValue += "{\"track\":\"" + track + "\"}";
                                    positionInfoValue += ",{\"trackDuration\":\"" + trackDuration + "\"}";
                                    positionInfoValue += ",{\"trackName\":\"" + trackName + "\"}";
                                    positionInfoValue += ",{\"trackArtist\":\"" + trackArtist + "\"}";
                                    positionInfoValue += ",{\"trackURI\":\"" + trackURI + "\"}";
                                    positionInfoValue += ",{\"relTime\":\"" + relTime + "\"}";
                                    positionInfoValue += ",{\"absTime\":\"" + absTime + "\"}";
                                    positionInfoValue += ",{\"relCount\":\"" + relCount + "\"}";
                                    positionInfoValue += ",{\"albumArtURI\":\"" + albumArtURI + "\"}";

                                    jsonResponse = "{\"commandtype\" : \"" + ECommandTypeToString(commandType) + "\", \"value\" : [" + positionInfoValue + "]}";

                                }
                            }
                        }
                        break;
                    case ECommandType.GetTransportSettings:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }

                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                    string playMode = "";

                                    actionResult.TryGetValue("PlayMode", out playMode);

                                    // Normalizes the device's PlayMode text, and the test order
                                    // matters because the values overlap. "SHUFFLE_NOREPEAT"
                                    // contains both shuffle and repeat but is caught by the
                                    // norepeat test first. "SHUFFLE_REPEAT_ONE" gives
                                    // ShuffleRepeatOne, and "REPEAT_ONE" gives RepeatOne. A repeat
                                    // value naming neither all nor one gives RepeatAll, and
                                    // anything else gives Unknown.
                                    if (playMode.ToLower().Contains("normal"))
                                    {
                                        playMode = "Normal";
                                    }
                                    else if (playMode.ToLower().Contains("shuffle") && playMode.ToLower().Contains("norepeat"))
                                    {
                                        playMode = "ShuffleNoRepeat";
                                    }
                                    else if (playMode.ToLower().Contains("shuffle") && playMode.ToLower().Contains("repeat") && playMode.ToLower().Contains("one"))
                                    {
                                        playMode = "ShuffleRepeatOne";
                                    }
                                    else if (playMode.ToLower().Contains("shuffle"))
                                    {
                                        // A bare shuffle value is reported as ShuffleRepeat for
                                        // devices whose manufacturer text contains the checked
                                        // substring, and as Shuffle for all other devices.
                                        if (device.Manufacturer.ToLower().Contains("sonos"))
                                        {
                                            playMode = "ShuffleRepeat";
                                        }
                                        else
                                        {
                                            playMode = "Shuffle";
                                        }
                                    }
                                    else if (playMode.ToLower().Contains("repeat") && playMode.ToLower().Contains("all"))
                                    {
                                        playMode = "RepeatAll";
                                    }
                                    else if (playMode.ToLower().Contains("repeat") && playMode.ToLower().Contains("one"))
                                    {
                                        playMode = "RepeatOne";
                                    }
                                    else if (playMode.ToLower().Contains("repeat"))
                                    {
                                        playMode = "RepeatAll";
                                    }
                                    else
                                    {
                                        playMode = "Unknown";
                                    }

                                    string playModeValue = "";

                                    playModeValue += "{\"playMode\":\"" + playMode + "\"}";

                                    jsonResponse = "{\"commandtype\" : \"" + ECommandTypeToString(commandType) + "\", \"value\" : [" + playModeValue + "]}";

                                }
                            }
                        }
                        break;
                    case ECommandType.GetTransportInfo:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }

                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                    string currentTransportState = "";
                                    string currentTransportStatus = "";
                                    string currentSpeed = "";

                                    actionResult.TryGetValue("CurrentTransportState", out currentTransportState);
                                    actionResult.TryGetValue("CurrentTransportStatus", out currentTransportStatus);
                                    actionResult.TryGetValue("CurrentSpeed", out currentSpeed);


                                    // Collapses the device state into four names.
                                    // "PAUSED_PLAYBACK" contains paused but not playing, so it
                                    // gives Paused, while "NO_MEDIA_PRESENT" matches none and
                                    // gives Unknown. Status and speed pass through unchanged.
                                    if (currentTransportState.ToLower().Contains("stopped"))
                                    {
                                        currentTransportState = "Stopped";
                                    }
                                    else if (currentTransportState.ToLower().Contains("playing"))
                                    {
                                        currentTransportState = "Playing";

                                    }
                                    else if (currentTransportState.ToLower().Contains("transitioning"))
                                    {
                                        currentTransportState = "Transitioning";

                                    }
                                    else if (currentTransportState.ToLower().Contains("paused"))
                                    {
                                        currentTransportState = "Paused";
                                    }
                                    else
                                    {
                                        currentTransportState = "Unknown";
                                    }

                                    string transportInfoValue = "";

                                    transportInfoValue += "{\"currentTransportState\":\"" + currentTransportState + "\"}";
                                    transportInfoValue += ",{\"currentTransportStatus\":\"" + currentTransportStatus + "\"}";
                                    transportInfoValue += ",{\"currentSpeed\":\"" + currentSpeed + "\"}";

                                    jsonResponse = "{\"commandtype\" : \"" + ECommandTypeToString(commandType) + "\", \"value\" : [" + transportInfoValue + "]}";

                                }
                            }
                        }
                        break;
                    case ECommandType.SetPlayModeShuffleRepeatOne:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }
                                    argumentsIn["NewPlayMode"] = "SHUFFLE_REPEAT_ONE";

                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;

                                }
                            }
                        }
                        break;
                    // Unlike the fixed play-mode cases, the caller supplies NewPlayMode, which is
                    // forwarded unchanged. Both resolve to the same SetPlayMode action.
                    case ECommandType.SetPlayerMode:
                        {
                            var device = GetDeviceByUDN(udn);
                            if (device != null)
                            {
                                ServiceAction action = GetServiceAction(commandType, device);
                                if (action != null)
                                {
                                    var argumentsIn = new Dictionary<string, string>(2);
                                    if ((parameters != null) && parameters.ContainsKey("InstanceID"))
                                    {
                                        argumentsIn["InstanceID"] = parameters["InstanceID"];
                                    }
                                    else
                                    {
                                        argumentsIn["InstanceID"] = "0";
                                    }
                                    if ((parameters != null) && parameters.ContainsKey("NewPlayMode"))
                                    {
                                        argumentsIn["NewPlayMode"] = parameters["NewPlayMode"];
                                    }
                                    else
                                    {
                                        break;
                                    }


                                    var actionResult = action.Invoke(argumentsIn);
                                    result = true;
                                }
                            }
                        }
                        break;
                    // Needs no device, so it runs for any UDN not held in _boseDevices, even an
                    // unknown one. Each msRadioModel's ToString is joined into an array. An empty
                    // search gives "[]" with result true, while a missing RadioURL gives result
                    // false and jsonResponse "".
                    case ECommandType.GetRadio:
                        {
                            if (parameters != null && parameters.ContainsKey("RadioURL"))
                            {
                                List<msRadioModel> result1 = msRadioTimeService.Search(parameters["RadioURL"]);
                                jsonResponse = "[";
                                foreach (var radio in result1)
                                {
                                    jsonResponse += radio.ToString() + ",";
                                }
                                jsonResponse = (jsonResponse != "[" ? jsonResponse.Substring(0, jsonResponse.Length - 1) : jsonResponse) + "]";
                                result = true;
                            }
                        }
                        break;
                    case ECommandType.Unknown:
                        break;
                    case ECommandType.LastChange:
                        break;
                    case ECommandType.Presets:
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {

            }
        }
        else
        {
            string error = "";
            // GetDeviceByUDN finds the device in _boseDevices here, and the service's result is
            // returned directly. jsonResponse stays "" on this path.
            result = msBoseService.Execute(commandType, GetDeviceByUDN(udn), out error, parameters);
        }

        return result;
    }

    /// <summary>
    /// Returns the first action whose name matches commandType through isEqual. The device's own
    /// services are searched in order, then its embedded devices depth-first, and null comes back
    /// when nothing matches. Because names are shared, SetPlayModeShuffle and SetPlayerMode find
    /// the same SetPlayMode action, and NowPlaying finds GetPositionInfo.
    /// </summary>
    public ServiceAction GetServiceAction(ECommandType commandType, Device device)
    {
        ServiceAction result = null;
        try
        {
            foreach (var service in device.Services)
            {
                // GetController is called for each service on every lookup, so
                // GetFunctionOfDevice's probing repeats this whole walk once for each action kind
                // it tests.
                List<ServiceAction> actions = new List<ServiceAction>(service.GetController().Actions.Values);
                foreach (var action in actions)
                {
                    if (isEqual(action.Name, commandType))
                    {
                        return action;
                    }
                }
            }
            // Embedded devices are searched only when no service of this device matched, so an
            // action on the root wins over one with the same name deeper down.
            if (device.Devices.Count > 0)
            {
                foreach (var d in device.Devices)
                {
                    result = this.GetServiceAction(commandType, d);
                    if (result != null)
                        return result;
                }
            }
        }
        catch (Exception)
        {

        }

        return result;
    }

    /// <summary>
    /// Returns the commands a device supports. Key-driven devices (those kept in _boseDevices)
    /// whose type is exactly "MediaRenderer" get a fixed list without probing. Every other known device is probed action by action, and an
    /// unknown udn yields an empty list.
    /// </summary>
    public List<EEVECommand> GetFunctionOfDevice(string udn)
    {
        List<EEVECommand> result = new List<EEVECommand>();

        // The comparison is exact and case-sensitive. Other type strings take the probing branch
        // below.
        if (_boseDevices.ContainsKey(udn) && GetDeviceByUDN(udn)?.Type?.Type == "MediaRenderer")
        {
            // These 25 commands are reported without any probing. They include presets, favorites
            // and the toggle commands that probing can never report, and they leave out Volume,
            // NextTrack, PreviousTrack, Browse and the play-mode commands.
            result.Add(EEVECommand.Play);
            result.Add(EEVECommand.Pause);
            result.Add(EEVECommand.Stop);

            result.Add(EEVECommand.Mute);

            result.Add(EEVECommand.ThumbsUp);
            result.Add(EEVECommand.ThumbsDown);
            result.Add(EEVECommand.Bookmark);
            result.Add(EEVECommand.Power);

            result.Add(EEVECommand.VolumeUp);
            result.Add(EEVECommand.VolumeDown);

            result.Add(EEVECommand.Preset1);
            result.Add(EEVECommand.Preset2);
            result.Add(EEVECommand.Preset3);
            result.Add(EEVECommand.Preset4);
            result.Add(EEVECommand.Preset5);
            result.Add(EEVECommand.Preset6);

            result.Add(EEVECommand.AuxInput);

            result.Add(EEVECommand.ShuffleOff);
            result.Add(EEVECommand.ShuffleOn);

            result.Add(EEVECommand.RepeatOff);
            result.Add(EEVECommand.RepeatOne);
            result.Add(EEVECommand.RepeatAll);

            result.Add(EEVECommand.PlayPause);

            result.Add(EEVECommand.AddFavorite);
            result.Add(EEVECommand.RemoveFavorite);
        }
        else
        {

            // An unknown UDN gives a null device here, and the method returns an empty list.
            var device = GetDeviceByUDN(udn);

            if (device != null)
            {
                //Check Eve supported command

                foreach (var cc in supportedCommand)
                {
                    // For each candidate, its action kinds are tried in order, and the first one
                    // the device has adds the candidate; break then skips the remaining kinds.
                    // Example: a device with SetVolume but no GetVolume still gets Volume. The
                    // Contains test always passes here because supportedCommand holds no
                    // duplicates.
                    List<ECommandType> commands = EEVECommandToECommandType(cc);

                    foreach (var command in commands)
                    {
                        var action = GetServiceAction(command, device);

                        if (action != null)
                        {
                            if (!result.Contains(cc))
                            {
                                result.Add(cc);
                                break;
                            }

                        }
                    }
                }
            }
        }

        return result;
    }


    /// <summary>
    /// Describes each device in the merged snapshot from GetDevices. Only the root device's type is
    /// checked, exactly and case-sensitively, so a root of another type that embeds a renderer is
    /// listed as Unknown, whereas GetAllPlayerDevices searches embedded devices. Each device costs
    /// a full capability probe through GetEVEUPnPCommand.
    /// </summary>
    public List<EVEUPnPDevice> GetEveUPnPDevices()
    {
        List<EVEUPnPDevice> result = new List<EVEUPnPDevice>();

        List<Device> cDevices = GetDevices().Values.ToList();

        foreach (Device d in cDevices)
        {
            EUPnPDeviceType type = EUPnPDeviceType.Unknown;
            // The comparison is case-sensitive, so a type string in another letter case falls to
            // Unknown.
            switch (d.Type.Type)
            {
                case "MediaRenderer":
                    type = EUPnPDeviceType.Player;
                    break;
                case "MediaServer":
                    type = EUPnPDeviceType.Server;
                    break;
                default:
                    type = EUPnPDeviceType.Unknown;
                    break;

            }
            EVEUPnPDevice device = new EVEUPnPDevice(
                d.FriendlyName,
                GetDeviceIP(d),
                d.Udn,
                 GetEVEUPnPCommand(d.Udn),
                type);
            result.Add(device);
        }

        return result;
    }

    /// <summary>
    /// Turns the capability list into command descriptors. The name is the enum's ToString, for
    /// example "NextTrack". Volume is a Slider, Mute a Switch, and PlayUrl, Browse, PlayerInfo and
    /// PlayerMode are Info; the rest are Pulse. Capabilities without a case here are dropped.
    /// </summary>
    public List<EVEUPnPCommand> GetEVEUPnPCommand(string udn)
    {
        List<EVEUPnPCommand> result = new List<EVEUPnPCommand>();
        List<EEVECommand> supportedCommands = GetFunctionOfDevice(udn);

        foreach (var supported in supportedCommands)
        {
            switch (supported)
            {
                case EEVECommand.Play:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.Pause:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.Stop:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.NextTrack:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.PreviousTrack:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.Volume:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Slider));
                    break;
                case EEVECommand.Mute:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Switch));
                    break;
                case EEVECommand.PlayModeNormal:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.PlayModeRepeatAll:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.PlayModeRepeatOne:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.PlayModeShuffleNoRepeat:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.PlayModeShuffle:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.PlayModeShuffleRepeatOne:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.PlayUrl:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Info));
                    break;
                case EEVECommand.ThumbsUp:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.ThumbsDown:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.Bookmark:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.Power:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.VolumeUp:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.VolumeDown:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.Preset1:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.Preset2:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.Preset3:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.Preset4:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.Preset5:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.Preset6:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.AuxInput:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.ShuffleOff:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.ShuffleOn:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.RepeatOff:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.RepeatOne:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.RepeatAll:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.PlayPause:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.AddFavorite:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.RemoveFavorite:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Pulse));
                    break;
                case EEVECommand.Browse:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Info));
                    break;
                case EEVECommand.PlayerInfo:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Info));
                    break;
                case EEVECommand.PlayerMode:
                    result.Add(new EVEUPnPCommand(supported.ToString(), EEVEComponentType.Info));
                    break;

                default:
                    break;
            }
        }
        return result;


    }

    /// <summary>
    /// Builds the device list by string concatenation. Example for one player with Play and Volume:
    /// [{"name":"Kitchen","udn":"...","ip":"...","device_type":"Player","commands":[{"command":"Play","component_type":"pulse"},{"command":"Volume","component_type":"slider"}]}].
    /// With no devices the result is [].
    /// </summary>
    public string EVEUPnPDevicesJSON()
    {

        string result = "[";

        List<EVEUPnPDevice> upnpDevices = new List<EVEUPnPDevice>();

        upnpDevices = GetEveUPnPDevices();

        foreach (EVEUPnPDevice device in upnpDevices)
        {
            result += "{\"name\":\"" + device.deviceName + "\",\"udn\":\"" + device.udn + "\",\"ip\":\"" + device.ip + "\",\"device_type\":\"" + device.deviceType.ToString() + "\",\"commands\":[";
            int i = 0;
            foreach (var eveDeviceCommand in device.eveDeviceCommands)
            {
                // The counter i adds a comma after every command but the last. A device with no
                // commands gets an empty commands array.
                if (i < device.eveDeviceCommands.Count - 1)
                {
                    result += "{\"command\":\"" + eveDeviceCommand.command + "\",\"component_type\":\"" + (eveDeviceCommand.componentType.ToString()).ToLower() + "\"},";
                }
                else
                {
                    result += "{\"command\":\"" + eveDeviceCommand.command + "\",\"component_type\":\"" + (eveDeviceCommand.componentType.ToString()).ToLower() + "\"}";
                }
                i++;
            }
            result += "]},";
        }

        // Every device entry ends in "]},", so the last comma is trimmed only when at least one
        // device was written.
        if (upnpDevices.Count > 0)
        {
            result = result.Substring(0, result.Length - 1);
        }
        result += "]";

        return result;
    }

    /// <summary>
    /// Lists players or servers by name and UDN. Any other deviceType leaves the list empty and
    /// gives {"devices":[]}.
    /// </summary>
    public string UPnPDevicesJSON(EUPnPDeviceType deviceType, bool asString)
    {
        List<Device> devices = new List<Device>();

        if (deviceType == EUPnPDeviceType.Player)
        {
            devices = GetAllPlayerDevices();
        }
        else if (deviceType == EUPnPDeviceType.Server)
        {
            devices = GetAllServerDevices();
        }

        if (asString)
        {
            // With asString each quote is written as backslash-quote, so the text can be placed
            // inside another JSON string, e.g.
            // {\"devices\":[{\"name\":\"Kitchen\",\"udn\":\"...\"}]}.
            string result = "{\\\"devices\\\":[";

            foreach (var d in devices)
            {
                result += "{\\\"name\\\":\\\"" + d.FriendlyName + "\\\",\\\"udn\\\":\\\"" + d.Udn + "\\\"},";
            }
            // With no devices there is no trailing comma to remove, so the closing brackets are
            // appended directly.
            if (devices.Count == 0)
            {
                return result + "]}";
            }
            return result.Substring(0, result.Length - 1) + "]}";
        }
        else
        {
            string result = "{\"devices\":[";

            foreach (var d in devices)
            {
                result += "{\"name\":\"" + d.FriendlyName + "\",\"udn\":\"" + d.Udn + "\"},";
            }
            if (devices.Count == 0)
            {
                return result + "]}";
            }
            return result.Substring(0, result.Length - 1) + "]}";
        }
    }

    /// <summary>
    /// Collects renderers from both tables, including renderers embedded at any depth,
    /// de-duplicated by UDN with the first one found kept.
    /// </summary>
    public List<Device> GetAllPlayerDevices()
    {
        Dictionary<string, Device> result = new Dictionary<string, Device>();

        List<Device> ds;
        // The device lists are read under _devicesLock, and the recursive search below runs on
        // that snapshot outside the lock.
        lock (_devicesLock)
            ds = this._devices.Values.ToList().MergeLists(this._boseDevices.Values.ToList());

        foreach (var d in ds)
        {
            Dictionary<string, Device> cPlayer = GetPlayerDeviceInDevice(d);

            foreach (var c in cPlayer)
            {
                if (!result.ContainsKey(c.Key))
                {
                    result.Add(c.Key, c.Value);
                }
            }

        }


        // Copies the values into a plain list. Its order follows the dictionary's enumeration,
        // which is not guaranteed to be insertion order.
        List<Device> resultList = new List<Device>();

        foreach (Device d in result.Values)
        {
            resultList.Add(d);
        }

        return resultList;
    }

    /// <summary>
    /// Same as GetAllPlayerDevices, but for media servers and only from _devices, so devices in
    /// _boseDevices are never listed as servers.
    /// </summary>
    public List<Device> GetAllServerDevices()
    {
        Dictionary<string, Device> result = new Dictionary<string, Device>();

        List<Device> ds;
        // Only the list is taken under the lock; the Device objects are then walked outside it.
        lock (_devicesLock)
            ds = this._devices.Values.ToList();

        foreach (var d in ds)
        {
            Dictionary<string, Device> cServer = GetServerDeviceInDevice(d);

            foreach (var c in cServer)
            {
                if (!result.ContainsKey(c.Key))
                {
                    result.Add(c.Key, c.Value);
                }
            }
        }

        List<Device> resultList = new List<Device>();

        foreach (Device d in result.Values)
        {
            resultList.Add(d);
        }

        return resultList;
    }

    /// <summary>
    /// Builds the full descriptor for each device: type from the root's exact type string, icons,
    /// address, supported methods and model data. Commands are mapped back by lowercased name, and
    /// capabilities without a case here, such as ThumbsUp or the presets, are left out of methods.
    /// </summary>
    public List<UPnPDevice> GetUPnPDevices()
    {
        List<UPnPDevice> result = new List<UPnPDevice>();

        List<Device> cDevices = GetDevices().Values.ToList();
        foreach (Device d in cDevices)
        {
            UPnPDevice device = new UPnPDevice();
            switch (d.Type.Type)
            {
                case "MediaRenderer":
                    device.deviceType = EUPnPDeviceType.Player;
                    break;
                case "MediaServer":
                    device.deviceType = EUPnPDeviceType.Server;
                    break;
                default:
                    device.deviceType = EUPnPDeviceType.Unknown;
                    break;

            }

            // Each icon's URL, height and width are copied into a UPnPIconModel, with "" as the
            // last value.
            var icons = d.Icons;

            foreach (Icon i in icons)
            {
                device.icons.Add(new UPnPIconModel(i.Url.ToString(), i.Height, i.Width, ""));
            }

            device.ip = GetDeviceIP(d);


            // Runs the same capability probe as GetEveUPnPDevices, so this method also walks every
            // service once for each probed action kind, per device.
            var methods = GetEVEUPnPCommand(d.Udn);

            foreach (var method in methods)
            {
                // Names come from enum ToString in GetEVEUPnPCommand, so lowercasing them matches
                // these case labels. Example: "PlayModeShuffle" becomes "playmodeshuffle".
                switch (method.command.ToLower())
                {
                    case "play":
                        device.methods.Add(EmsUPnPCommand.Play);
                        break;
                    case "pause":
                        device.methods.Add(EmsUPnPCommand.Pause);
                        break;
                    case "stop":
                        device.methods.Add(EmsUPnPCommand.Stop);
                        break;
                    case "nexttrack":
                        device.methods.Add(EmsUPnPCommand.NextTrack);
                        break;
                    case "previoustrack":
                        device.methods.Add(EmsUPnPCommand.PreviousTrack);
                        break;
                    case "volume":
                        device.methods.Add(EmsUPnPCommand.Volume);
                        break;
                    case "mute":
                        device.methods.Add(EmsUPnPCommand.Mute);
                        break;
                    case "playmodenormal":
                        device.methods.Add(EmsUPnPCommand.PlayModeNormal);
                        break;
                    case "playmoderepeatall":
                        device.methods.Add(EmsUPnPCommand.PlayModeRepeatAll);
                        break;
                    case "playmoderepeatone":
                        device.methods.Add(EmsUPnPCommand.PlayModeRepeatOne);
                        break;
                    case "playmodeshufflenorepeat":
                        device.methods.Add(EmsUPnPCommand.PlayModeShuffleNoRepeat);
                        break;
                    case "playmodeshuffle":
                        device.methods.Add(EmsUPnPCommand.PlayModeShuffle);
                        break;
                    case "playmodeshufflerepeatone":
                        device.methods.Add(EmsUPnPCommand.PlayModeShuffleRepeatOne);
                        break;
                    case "playurl":
                        device.methods.Add(EmsUPnPCommand.PlayUrl);
                        break;
                    case "browse":
                        device.methods.Add(EmsUPnPCommand.Browse);
                        break;
                    case "playerinfo":
                        device.methods.Add(EmsUPnPCommand.PlayerInfo);
                        break;
                    case "playermode":
                        device.methods.Add(EmsUPnPCommand.PlayerMode);
                        break;
                    default:
                        break;
                }
            }



            string modelName = "";
            string modelNumber = "";
            string modelURL = "";

            // Empty model name or number and a null model URL become "Unknown", so the descriptor
            // never carries an empty model field.
            if (!string.IsNullOrEmpty(d.ModelName))
            {
                modelName = d.ModelName;
            }
            else
            {
                modelName = "Unknown";
            }

            if (!string.IsNullOrEmpty(d.ModelNumber))
            {
                modelNumber = d.ModelNumber;
            }
            else
            {
                modelNumber = "Unknown";
            }

            if (d.ModelUrl != null)
            {
                modelURL = d.ModelUrl.ToString();
            }
            else
            {
                modelURL = "Unknown";
            }
            device.model = new UPnPDeviceModelDescriptor(modelName, modelNumber, modelURL);

            device.name = d.FriendlyName;
            device.udn = d.Udn;

            result.Add(device);
        }

        return result;
    }

    /// <summary>
    /// Returns a fixed one-element list, built fresh on every call, that does not depend on the
    /// discovered devices.
    /// </summary>
    public List<msServiceModel> GetActiveServices()
    {
        return new List<msServiceModel>() { new msServiceModel("TuneIn Radio", msEServiceType.Radio, "") };
    }
}
