using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using GarvoTix;
using Logic.Components.EVE;
using Newtonsoft.Json.Linq;
using UPnPCommand_Plugin;
using UpnpMediaDevices;
using Xunit;

namespace Logic.Tests
{
    /// <summary>
    /// UPnPCommand: the plug-in is set up as Main does against EVE Base on the EVE stand-in; its
    /// msUPnPServer finds the UPnP stand-ins (stubs/UpnpMediaDevices) over SSDP, so these tests need
    /// the network namespace of ../shared/netns-run.sh (multicast routed to loopback).
    /// Panel parameters carry {plugin:"upnp_command", command, udn, commandcomponent} in customData;
    /// tunnel requests go through the parameter 999998 (EVEInfo999998).
    /// </summary>
    [Collection("EVE")]
    public class UpnpTests
    {
        const uint Tunnel = 999998;

        static JObject Param(int id, string type, object customData = null)
        {
            return new JObject
            {
                ["UId"] = id.ToString(),
                ["type"] = type,
                ["name"] = "Casa.Musica.P" + id,
                ["usertitle"] = "P" + id,
                ["customData"] = customData == null ? "" : JObject.FromObject(customData).ToString(Newtonsoft.Json.Formatting.None),
                ["tags"] = "",
                ["icons"] = new JArray()
            };
        }

        static JObject Command(int id, string type, string command, string udn, object extra = null)
        {
            JObject cd = JObject.FromObject(new { plugin = "upnp_command", command = command, udn = udn, commandcomponent = id.ToString() });
            if (extra != null)
                cd.Merge(JObject.FromObject(extra));
            JObject p = Param(id, type);
            p["customData"] = cd.ToString(Newtonsoft.Json.Formatting.None);
            return p;
        }

        static string Project(params JObject[] components)
        {
            JObject p = JObject.Parse(EveStandIn.DefaultProjectJson);
            p["Components"] = new JArray(new[] { Param((int)Tunnel, "text") }.Concat(components));
            return p.ToString();
        }

        /// <summary>EVE Base on the stand-in, then UPnPCommand as Main sets it up.</summary>
        static EveStandIn StartProgram(string project, out UPnPCommand_Base upnp)
        {
            EVESuperBase.searchList.Clear();
            EveStandIn eve = EveStandIn.Start(project);
            eve.StartEveBase();
            Assert.True(eve.WaitReady(), "EVE Base not ready");
            PlugIn plugin = new UPnPCommand_Plugin.UPnPCommand_Plugin();
            plugin.Init();
            ComponentList list;
            plugin.Setup(out list);
            foreach (Component c in list.toList())
            {
                PlugIn.globalComponentList.Add(c);
            }
            foreach (Component c in list.toList())
                c.initAfterConfigLoad(PlugIn.globalComponentList);
            eve.EveBase.OnComponentsDataReady();
            UPnPCommand_Base b = (UPnPCommand_Base)PlugIn.globalComponentList.searchOriginalUID("UPnPCommand_Base");
            Assert.True(EveStandIn.WaitFor(() => b.initCompleted, 20000), "UPnPCommand_Base did not complete");
            upnp = b;
            return eve;
        }

        /// <summary>Stops the plug-in's UPnP server (discovery thread and client).</summary>
        static void StopServer(UPnPCommand_Base b)
        {
            msUPnPServer server = (msUPnPServer)typeof(UPnPCommand_Base).GetField("server", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(b);
            if (server != null)
                server.Thread_Stop();
        }

        static string Request(string key, object args)
        {
            return new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.UPnP, ELogicDataTunnelCommandType.Request, LogicDataTunnelProtocol.EVEManagerID,
                LogicDataTunnelProtocol.EVELogicID, "7", new Dictionary<string, string> { { key, JObject.FromObject(args).ToString(Newtonsoft.Json.Formatting.None) } }).ToString();
        }

        /// <summary>The decoded parameter key of a response the program wrote on the tunnel, or null.</summary>
        static string Reply(string written, string key)
        {
            LogicDataTunnelProtocol p = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(written, LogicDataTunnelProtocol.EVEManagerID);
            if (p == null || p.command != ELogicDataTunnelCommandType.Response || p.parameters == null || !p.parameters.ContainsKey(key))
                return null;
            return msUPnPMessage.DecodeMessageParameters(p.parameters)[key];
        }

        /// <summary>Waits for the device graph the program broadcasts once it has found the device.</summary>
        static void WaitDiscovered(EveStandIn eve, string udn)
        {
            Assert.NotNull(eve.WaitWrite(Tunnel, v => (Reply(v, "upnpGraph") ?? "").Contains(udn), 20000));
        }

        /// <summary>Sends a tunnel request and returns the replyKey of the answer written after it.</summary>
        static string Ask(EveStandIn eve, string key, object args, string replyKey)
        {
            List<EveServer.Written> writes = eve.Server.Writes;
            int before;
            lock (writes) before = writes.Count;
            eve.Set(Tunnel, Request(key, args));
            string answer = null;
            Assert.True(EveStandIn.WaitFor(() =>
            {
                lock (writes)
                    answer = writes.Skip(before).Where(w => w.id == Tunnel && !w.value.Contains("\"EVE_Broadcast\""))
                        .Select(w => Reply(w.value, replyKey)).FirstOrDefault(r => r != null);
                return answer != null;
            }, 15000), "no answer to " + key);
            return answer;
        }

        [Fact]
        public void Panel_commands_drive_the_renderer_and_the_volume_slider_follows_it()
        {
            using (MediaRenderer renderer = new MediaRenderer("Soggiorno"))
            {
                renderer.Start();
                string udn = renderer.Udn;
                string project = Project(
                    Command(31, "pulse", "play", udn),
                    Command(32, "slider", "volume", udn, new { min = "0", max = "100", step = "1", digits = "0" }),
                    Command(33, "switch", "mute", udn),
                    Command(34, "text", "playurl", udn),
                    Command(35, "pulse", "playmoderepeatall", udn));
                UPnPCommand_Base upnp;
                using (EveStandIn eve = StartProgram(project, out upnp))
                {
                    try
                    {
                        WaitDiscovered(eve, udn);

                        eve.Set(31, "true");
                        Assert.True(renderer.WaitFor("Play"), string.Join("|", renderer.Received));

                        eve.Set(32, "0.5");
                        Assert.True(renderer.WaitFor("SetVolume 50"), string.Join("|", renderer.Received));

                        // the device's own volume change comes back as LastChange, on the slider's scale
                        renderer.SetVolumeOnDevice(12);
                        Assert.NotNull(eve.WaitWrite(32, v => Math.Abs(double.Parse(v, CultureInfo.InvariantCulture) - 0.12) < 0.001));

                        eve.Set(33, "true");
                        Assert.True(EveStandIn.WaitFor(() => renderer.Mute), string.Join("|", renderer.Received));

                        eve.Set(35, "true");
                        Assert.True(EveStandIn.WaitFor(() => renderer.PlayMode == "REPEAT_ALL"));

                        eve.Set(34, "http://127.0.0.1:9/radio.mp3");
                        Assert.True(EveStandIn.WaitFor(() => renderer.Uri == "http://127.0.0.1:9/radio.mp3" && renderer.TransportState == "PLAYING"));

                        // settings page: pluginconfig saves and switches UPnPCommandOnOff, the switch saves the status
                        Component onOff = PlugIn.globalComponentList.searchUID("UPnPCommandOnOff");
                        upnp.updateInfo("{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"UPnPCommand_Plugin\",\"pluginStatus\":\"enabled\"}");
                        Assert.Equal("true", onOff.value.ToString().ToLower());
                        Assert.Equal("enabled", (string)JObject.Parse(upnp.getInfo())["pluginStatus"]);
                        onOff.updateValue("false");
                        upnp.updateComponentFromLogic(onOff);
                        Assert.Equal("disabled", (string)JObject.Parse(upnp.getInfo())["pluginStatus"]);
                    }
                    finally
                    {
                        StopServer(upnp);
                    }
                }
            }
        }

        [Fact]
        public void Tunnel_lists_players_browses_the_media_server_and_reports_the_player()
        {
            using (MediaRenderer renderer = new MediaRenderer("Cucina"))
            using (MediaServer media = new MediaServer("NAS"))
            {
                media.AddContainer("1", "0", "Jazz");
                media.AddItem("1/1", "1", "Blue Train", "object.item.audioItem.musicTrack", "http://127.0.0.1:9/blue.mp3",
                    "John Coltrane", "Blue Train LP", "Hard bop", "0:10:43");
                renderer.Start();
                media.Start();
                UPnPCommand_Base upnp;
                using (EveStandIn eve = StartProgram(Project(), out upnp))
                {
                    try
                    {
                        WaitDiscovered(eve, renderer.Udn);
                        WaitDiscovered(eve, media.Udn);

                        JArray players = JArray.Parse(Ask(eve, "deviceslist", new { }, "devices"));
                        Assert.Equal(new[] { renderer.Udn }, players.Select(p => (string)p["udn"]).ToArray());
                        Assert.Contains("volume", players[0]["methods"].Select(m => (string)m["name"]));

                        JArray folders = JArray.Parse(Ask(eve, "browse", new { udn = media.Udn, id = "0" }, "browse"));
                        Assert.Equal("folder", (string)folders.Single()["item_type"]);
                        JArray items = JArray.Parse(Ask(eve, "browse", new { udn = media.Udn, id = "1" }, "browse"));
                        JObject item = (JObject)items.Single();
                        Assert.Equal("Blue Train", (string)item["name"]);
                        JObject data = JObject.Parse((string)item["folder_data"]);
                        Assert.Equal("Hard bop", (string)data["genre"]);
                        Assert.Equal("Blue Train LP", (string)data["album"]);
                        Assert.Equal("John Coltrane", (string)data["artist"]);
                        Assert.Equal("http://127.0.0.1:9/blue.mp3", (string)data["item_uri"]);

                        Ask(eve, "playurl", new { udn = renderer.Udn, url = (string)data["item_uri"], autostart = "true" }, "value");
                        Ask(eve, "volume", new { udn = renderer.Udn, value = "40" }, "value");
                        Assert.True(EveStandIn.WaitFor(() => renderer.TransportState == "PLAYING" && renderer.Volume == 40));

                        JArray info = JArray.Parse(Ask(eve, "playerinfo", new { udn = renderer.Udn }, "playerInfo"));
                        Func<string, string> field = k => (string)info.Single(o => o[k] != null)[k];
                        Assert.Equal("Playing", field("playState"));
                        Assert.Equal("40", field("volumeValue"));
                        Assert.Equal("False", field("muteValue"));
                    }
                    finally
                    {
                        StopServer(upnp);
                    }
                }
            }
        }

        [Fact]
        public void Key_commands_of_a_bose_speaker_are_posted_to_its_key_endpoint()
        {
            using (MediaRenderer speaker = new MediaRenderer("SoundTouch", "Bose Corporation"))
            using (BoseKeyEndpoint keys = new BoseKeyEndpoint(speaker))
            {
                speaker.Start();
                keys.Start("127.0.0.1", 8090);
                UPnPCommand_Base upnp;
                using (EveStandIn eve = StartProgram(Project(Command(41, "pulse", "thumbsup", speaker.Udn)), out upnp))
                {
                    try
                    {
                        WaitDiscovered(eve, speaker.Udn);

                        eve.Set(41, "true");
                        Assert.True(speaker.WaitFor("key press THUMBS_UP"), string.Join("|", speaker.Received));
                        eve.Set(41, "false");
                        Assert.True(speaker.WaitFor("key release THUMBS_UP"), string.Join("|", speaker.Received));

                        // a transport command for it is a key tap too, not a UPnP action
                        Ask(eve, "pause", new { udn = speaker.Udn }, "value");
                        Assert.True(speaker.WaitFor("key press PAUSE"));
                        Assert.Equal("PAUSED_PLAYBACK", speaker.TransportState);
                        Assert.DoesNotContain("Pause", speaker.Received);
                    }
                    finally
                    {
                        StopServer(upnp);
                    }
                }
            }
        }

        [Fact]
        public void Radio_search_lists_the_opml_stations_and_a_tune_link_gives_the_stream()
        {
            using (OpmlServer.OpmlServer opml = new OpmlServer.OpmlServer())
            {
                opml.AddStation("Radio Uno", "http://127.0.0.1:9/uno.mp3");
                opml.AddStation("Jazz FM", "http://127.0.0.1:9/jazz.mp3");
                opml.Start();
                string startup = RadioTimeOpmlApi.RadioTimeSetting.DefaultStartupUrl;
                RadioTimeOpmlApi.RadioTimeSetting.DefaultStartupUrl = opml.BaseUrl;
                UPnPCommand_Base upnp;
                using (EveStandIn eve = StartProgram(Project(), out upnp))
                {
                    try
                    {
                        // no URL: the startup listing of the setting
                        JArray all = JArray.Parse(Ask(eve, "searchradio", new { radioURL = "" }, "radios"));
                        Assert.Equal(new[] { "Radio Uno", "Jazz FM" }, all.Select(r => (string)r["name"]).ToArray());

                        JArray found = JArray.Parse(Ask(eve, "searchradio", new { radioURL = opml.BaseUrl + "Search.ashx?query=jazz" }, "radios"));
                        JObject jazz = (JObject)found.Single();
                        Assert.Equal("Jazz FM", (string)jazz["name"]);

                        JArray tuned = JArray.Parse(Ask(eve, "searchradio", new { radioURL = (string)jazz["url"] }, "radios"));
                        Assert.Equal("http://127.0.0.1:9/jazz.mp3", (string)tuned.Single()["url"]);
                        Assert.Equal("True", (string)tuned.Single()["isStreamingURL"]);

                        JArray services = JArray.Parse(Ask(eve, "services", new { }, "services"));
                        Assert.Equal("TuneIn Radio", (string)services.Single()["name"]);
                    }
                    finally
                    {
                        RadioTimeOpmlApi.RadioTimeSetting.DefaultStartupUrl = startup;
                        StopServer(upnp);
                    }
                }
            }
        }

        [Fact]
        public void A_server_stopped_and_started_again_finds_a_new_player()
        {
            using (MediaRenderer first = new MediaRenderer("Studio"))
            using (MediaRenderer second = new MediaRenderer("Bagno"))
            {
                first.Start();
                UPnPCommand_Base upnp;
                using (EveStandIn eve = StartProgram(Project(), out upnp))
                {
                    try
                    {
                        WaitDiscovered(eve, first.Udn);
                        msUPnPServer server = (msUPnPServer)typeof(UPnPCommand_Base).GetField("server", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(upnp);
                        server.Thread_Stop();
                        server.Thread_Start();
                        second.Start();
                        WaitDiscovered(eve, second.Udn);
                    }
                    finally
                    {
                        StopServer(upnp);
                    }
                }
            }
        }

        [Fact]
        public void Track_metadata_that_is_not_well_formed_gives_no_document()
        {
            Assert.Null(msXMLUtility.xmlToNanoXMLDocument("<DIDL-Lite><item><title>Blue Train</item></DIDL-Lite>"));
        }
    }
}
