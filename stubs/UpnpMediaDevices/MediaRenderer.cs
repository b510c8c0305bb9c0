// Stand-in for a UPnP AV MediaRenderer (a network player): AVTransport (SetAVTransportURI, Play,
// Pause, Stop, Next, Previous, SetPlayMode, GetPositionInfo, GetTransportInfo,
// GetTransportSettings) and RenderingControl (Get/SetVolume, Get/SetMute). Each change is sent as a
// LastChange event, including changes made on the device itself (SetVolumeOnDevice, SetMuteOnDevice).
// It announces itself over SSDP and serves its description and SOAP control on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Threading;
using Mono.Upnp;

namespace UpnpMediaDevices
{
    public class MediaRenderer : IDisposable
    {
        public string Udn { get; private set; }
        public string FriendlyName { get; private set; }
        public string Manufacturer { get; private set; }
        public int Port { get; private set; }

        public string TransportState { get { lock (sync) return transportState; } }
        public string Uri { get { lock (sync) return uri; } }
        public string PlayMode { get { lock (sync) return playMode; } }
        public int Volume { get { lock (sync) return volume; } }
        public bool Mute { get { lock (sync) return mute; } }
        public int Track { get { lock (sync) return track; } }

        /// <summary>Every action received, e.g. "SetVolume 30", in order.</summary>
        public List<string> Received { get { lock (sync) return new List<string>(received); } }

        readonly object sync = new object();
        readonly List<string> received = new List<string>();
        string transportState = "NO_MEDIA_PRESENT";
        string uri = "";
        string uriMetaData = "";
        string playMode = "NORMAL";
        int volume = 20;
        bool mute = false;
        int track = 0;
        DateTime playStart = DateTime.MinValue;
        TimeSpan played = TimeSpan.Zero;

        DateTime lastEvent = DateTime.MinValue;
        UpnpServiceBuilder avTransport = new UpnpServiceBuilder(true);
        UpnpServiceBuilder renderingControl = new UpnpServiceBuilder(true);
        Server server;
        UpnpServiceBuilder.SearchWatcher searches;

        public MediaRenderer(string friendlyName, string manufacturer = "UPnP stand-in", string udn = null)
        {
            FriendlyName = friendlyName;
            Manufacturer = manufacturer;
            Udn = udn ?? "uuid:" + Guid.NewGuid();
        }

        public void Start(int port = 0)
        {
            Port = port > 0 ? port : UpnpServiceBuilder.FreePort();

            avTransport.Action("SetAVTransportURI", SetAVTransportURI, "in:InstanceID:A_ARG_TYPE_InstanceID", "in:CurrentURI:AVTransportURI", "in:CurrentURIMetaData:AVTransportURIMetaData");
            avTransport.Action("Play", a => Transport("Play", "PLAYING"), "in:InstanceID:A_ARG_TYPE_InstanceID", "in:Speed:TransportPlaySpeed");
            avTransport.Action("Pause", a => Transport("Pause", "PAUSED_PLAYBACK"), "in:InstanceID:A_ARG_TYPE_InstanceID");
            avTransport.Action("Stop", a => Transport("Stop", "STOPPED"), "in:InstanceID:A_ARG_TYPE_InstanceID");
            avTransport.Action("Next", a => Step("Next", 1), "in:InstanceID:A_ARG_TYPE_InstanceID");
            avTransport.Action("Previous", a => Step("Previous", -1), "in:InstanceID:A_ARG_TYPE_InstanceID");
            avTransport.Action("SetPlayMode", SetPlayMode, "in:InstanceID:A_ARG_TYPE_InstanceID", "in:NewPlayMode:CurrentPlayMode");
            avTransport.Action("GetPositionInfo", GetPositionInfo, "in:InstanceID:A_ARG_TYPE_InstanceID",
                "out:Track:CurrentTrack", "out:TrackDuration:CurrentTrackDuration", "out:TrackMetaData:CurrentTrackMetaData",
                "out:TrackURI:CurrentTrackURI", "out:RelTime:RelativeTimePosition", "out:AbsTime:AbsoluteTimePosition",
                "out:RelCount:RelativeCounterPosition", "out:AbsCount:AbsoluteCounterPosition");
            avTransport.Action("GetTransportInfo", GetTransportInfo, "in:InstanceID:A_ARG_TYPE_InstanceID",
                "out:CurrentTransportState:TransportState", "out:CurrentTransportStatus:TransportStatus", "out:CurrentSpeed:TransportPlaySpeed");
            avTransport.Action("GetTransportSettings", GetTransportSettings, "in:InstanceID:A_ARG_TYPE_InstanceID",
                "out:PlayMode:CurrentPlayMode", "out:RecQualityMode:CurrentRecordQualityMode");

            renderingControl.Action("GetVolume", a => Out("CurrentVolume", Volume.ToString(CultureInfo.InvariantCulture)), "in:InstanceID:A_ARG_TYPE_InstanceID", "in:Channel:A_ARG_TYPE_Channel", "out:CurrentVolume:Volume");
            renderingControl.Action("SetVolume", SetVolume, "in:InstanceID:A_ARG_TYPE_InstanceID", "in:Channel:A_ARG_TYPE_Channel", "in:DesiredVolume:Volume");
            renderingControl.Action("GetMute", a => Out("CurrentMute", Mute ? "1" : "0"), "in:InstanceID:A_ARG_TYPE_InstanceID", "in:Channel:A_ARG_TYPE_Channel", "out:CurrentMute:Mute");
            renderingControl.Action("SetMute", SetMute, "in:InstanceID:A_ARG_TYPE_InstanceID", "in:Channel:A_ARG_TYPE_Channel", "in:DesiredMute:Mute");

            Root root = new Root(new DeviceType("schemas-upnp-org", "MediaRenderer", new Version(1, 0)), Udn, FriendlyName, Manufacturer, "Renderer stand-in",
                new DeviceOptions
                {
                    ModelNumber = "1",
                    Services = new Service[] {
                        avTransport.Build("AVTransport", "urn:upnp-org:serviceId:AVTransport"),
                        renderingControl.Build("RenderingControl", "urn:upnp-org:serviceId:RenderingControl") }
                });
            server = new Server(root, new System.Uri("http://127.0.0.1:" + Port + "/"));
            searches = new UpnpServiceBuilder.SearchWatcher();
            server.Start();
        }

        public void Dispose()
        {
            if (server != null)
            {
                // Mono.Upnp publishes events one second after they are raised, and a stop that
                // falls inside that second leaves its publishing thread waiting for good.
                TimeSpan wait = lastEvent.AddSeconds(1.5) - DateTime.Now;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
                searches.WaitQuiet();
                server.Stop();
                server.Dispose();
                server = null;
                searches.Dispose();
            }
        }

        /// <summary>The volume is changed on the device itself (its own buttons).</summary>
        public void SetVolumeOnDevice(int value)
        {
            lock (sync) volume = value;
            SendRenderingControlChange();
        }

        public void SetMuteOnDevice(bool value)
        {
            lock (sync) mute = value;
            SendRenderingControlChange();
        }

        /// <summary>Waits until an action whose log line starts with prefix has been received.</summary>
        public bool WaitFor(string prefix, int milliseconds = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            lock (sync)
            {
                while (true)
                {
                    foreach (string r in received)
                        if (r.StartsWith(prefix, StringComparison.Ordinal))
                            return true;
                    TimeSpan left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero)
                        return false;
                    Monitor.Wait(sync, left);
                }
            }
        }

        public string Describe()
        {
            lock (sync)
                return FriendlyName + " [" + Udn + "] " + transportState + " uri=" + uri + " track=" + track + " mode=" + playMode + " volume=" + volume + " mute=" + mute;
        }

        internal void Log(string line)
        {
            lock (sync)
            {
                received.Add(line);
                Monitor.PulseAll(sync);
            }
            Console.WriteLine(FriendlyName + ": " + line);
        }

        // ---------------- actions ----------------

        IDictionary<string, string> SetAVTransportURI(IDictionary<string, string> a)
        {
            lock (sync)
            {
                uri = UpnpServiceBuilder.Get(a, "CurrentURI");
                uriMetaData = UpnpServiceBuilder.Get(a, "CurrentURIMetaData");
                transportState = "STOPPED";
                track = 1;
                played = TimeSpan.Zero;
            }
            Log("SetAVTransportURI " + Uri);
            SendAVTransportChange();
            return Out();
        }

        /// <summary>Changes the transport state; action (when given) is logged as received.</summary>
        internal IDictionary<string, string> Transport(string action, string state)
        {
            lock (sync)
            {
                if (transportState == "PLAYING" && state != "PLAYING")
                    played += DateTime.Now - playStart;
                if (state == "PLAYING" && transportState != "PLAYING")
                    playStart = DateTime.Now;
                if (state == "STOPPED")
                    played = TimeSpan.Zero;
                transportState = state;
            }
            if (action != null)
                Log(action);
            SendAVTransportChange();
            return Out();
        }

        IDictionary<string, string> Step(string action, int delta)
        {
            lock (sync)
            {
                track = Math.Max(1, track + delta);
                played = TimeSpan.Zero;
                playStart = DateTime.Now;
            }
            Log(action);
            SendAVTransportChange();
            return Out();
        }

        IDictionary<string, string> SetPlayMode(IDictionary<string, string> a)
        {
            lock (sync) playMode = UpnpServiceBuilder.Get(a, "NewPlayMode");
            Log("SetPlayMode " + PlayMode);
            SendAVTransportChange();
            return Out();
        }

        IDictionary<string, string> SetVolume(IDictionary<string, string> a)
        {
            int v = int.Parse(UpnpServiceBuilder.Get(a, "DesiredVolume"), CultureInfo.InvariantCulture);
            lock (sync) volume = Math.Max(0, Math.Min(100, v));
            Log("SetVolume " + v);
            SendRenderingControlChange();
            return Out();
        }

        IDictionary<string, string> SetMute(IDictionary<string, string> a)
        {
            string v = UpnpServiceBuilder.Get(a, "DesiredMute").ToLowerInvariant();
            lock (sync) mute = v == "1" || v == "true" || v == "yes";
            Log("SetMute " + v);
            SendRenderingControlChange();
            return Out();
        }

        IDictionary<string, string> GetPositionInfo(IDictionary<string, string> a)
        {
            lock (sync)
            {
                TimeSpan rel = played + (transportState == "PLAYING" ? DateTime.Now - playStart : TimeSpan.Zero);
                string time = ((int)rel.TotalHours) + ":" + rel.ToString("mm\\:ss");
                return Out("Track", track.ToString(CultureInfo.InvariantCulture),
                    "TrackDuration", "0:00:00",
                    "TrackMetaData", uriMetaData,
                    "TrackURI", uri,
                    "RelTime", time,
                    "AbsTime", time,
                    "RelCount", "2147483647",
                    "AbsCount", "2147483647");
            }
        }

        IDictionary<string, string> GetTransportInfo(IDictionary<string, string> a)
        {
            return Out("CurrentTransportState", TransportState, "CurrentTransportStatus", "OK", "CurrentSpeed", "1");
        }

        IDictionary<string, string> GetTransportSettings(IDictionary<string, string> a)
        {
            return Out("PlayMode", PlayMode, "RecQualityMode", "NOT_IMPLEMENTED");
        }

        // ---------------- events ----------------

        void SendAVTransportChange()
        {
            string x;
            lock (sync)
                x = "<Event xmlns=\"urn:schemas-upnp-org:metadata-1-0/AVT/\"><InstanceID val=\"0\">" +
                    "<TransportState val=\"" + transportState + "\"/>" +
                    "<AVTransportURI val=\"" + SecurityElement.Escape(uri) + "\"/>" +
                    "<CurrentTrack val=\"" + track + "\"/>" +
                    "<CurrentPlayMode val=\"" + playMode + "\"/>" +
                    "</InstanceID></Event>";
            lastEvent = DateTime.Now;
            avTransport.LastChange.Send(x);
        }

        void SendRenderingControlChange()
        {
            string x;
            lock (sync)
                x = "<Event xmlns=\"urn:schemas-upnp-org:metadata-1-0/RCS/\"><InstanceID val=\"0\">" +
                    "<Volume channel=\"Master\" val=\"" + volume + "\"/>" +
                    "<Mute channel=\"Master\" val=\"" + (mute ? "1" : "0") + "\"/>" +
                    "</InstanceID></Event>";
            lastEvent = DateTime.Now;
            renderingControl.LastChange.Send(x);
        }

        static IDictionary<string, string> Out(params string[] pairs)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                d[pairs[i]] = pairs[i + 1];
            return d;
        }
    }
}
