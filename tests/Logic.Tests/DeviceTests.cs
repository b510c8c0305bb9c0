using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using DeviceStandIns;
using GarvoTix;
using Logic.Components.EVE;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Logic.Tests
{
    /// <summary>
    /// Device plug-ins (Eiscp, Bluestream, CEC, IntesisWiFi + Clima, IPCameraImage, DinaCloud,
    /// Onvif, LiveTouch): each plug-in is set up as Main does against EVE Base on the EVE stand-in,
    /// whose project carries the plug-in's settings, and talks to its device stand-in
    /// (stubs/DeviceStandIns, CEC: Debian's sshd) on loopback. Run inside ../shared/netns-run.sh
    /// (CEC's sshd listens on port 22, Onvif discovery needs multicast on loopback).
    /// </summary>
    [Collection("EVE")]
    public class DeviceTests
    {
        const uint Tunnel = 999998;

        static JObject Param(int id, string type, object customData = null)
        {
            return new JObject
            {
                ["UId"] = id.ToString(),
                ["type"] = type,
                ["name"] = "Casa.Dispositivi.P" + id,
                ["usertitle"] = "P" + id,
                ["customData"] = customData == null ? "" : JObject.FromObject(customData).ToString(Newtonsoft.Json.Formatting.None),
                ["tags"] = "",
                ["icons"] = new JArray()
            };
        }

        /// <summary>customData carrying a "userdata" JSON text (plug-ins keyed by userData plugin).</summary>
        static object UserData(object userData, object extra = null)
        {
            JObject cd = extra == null ? new JObject() : JObject.FromObject(extra);
            cd["userdata"] = JObject.FromObject(userData).ToString(Newtonsoft.Json.Formatting.None);
            return cd;
        }

        static string Project(params JObject[] components)
        {
            JObject p = JObject.Parse(EveStandIn.DefaultProjectJson);
            p["Components"] = new JArray(components);
            return p.ToString();
        }

        /// <summary>EVE Base on the stand-in, then the plug-in as Main sets it up.</summary>
        static EveStandIn StartProgram(string project, params PlugIn[] plugins)
        {
            EVESuperBase.searchList.Clear();
            EveStandIn eve = EveStandIn.Start(project);
            eve.StartEveBase();
            Assert.True(eve.WaitReady(), "EVE Base not ready");
            List<Component> added = new List<Component>();
            foreach (PlugIn plugin in plugins)
            {
                plugin.Init();
                ComponentList list;
                plugin.Setup(out list);
                foreach (Component c in list.toList())
                {
                    PlugIn.globalComponentList.Add(c);
                    added.Add(c);
                }
            }
            foreach (Component c in added)
                c.initAfterConfigLoad(PlugIn.globalComponentList);
            eve.EveBase.OnComponentsDataReady();
            return eve;
        }

        static T Base<T>(string originalUID) where T : EVESuperBase
        {
            T b = (T)PlugIn.globalComponentList.searchOriginalUID(originalUID);
            Assert.True(EveStandIn.WaitFor(() => b.initCompleted, 20000), originalUID + " did not complete");
            return b;
        }

        static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>Stops a thread the plug-in started and never stops (its Stop()).</summary>
        static void Stop(object o)
        {
            if (o != null)
                o.GetType().GetMethod("Stop").Invoke(o, null);
        }

        static bool Near(string written, double expected)
        {
            double d;
            return double.TryParse(written, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && Math.Abs(d - expected) < 0.001;
        }

        /// <summary>Settings page: pluginconfig saves and moves the on/off switch, the switch saves the status.</summary>
        static void AssertSettingsPage(EVESuperBase b, string switchUid)
        {
            Component onOff = PlugIn.globalComponentList.searchUID(switchUid);
            b.updateInfo("{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"x\",\"pluginStatus\":\"disabled\"}");
            Assert.Equal("false", onOff.value.ToString().ToLower());
            Assert.Equal("disabled", (string)JObject.Parse(b.getInfo())["pluginStatus"]);
            onOff.updateValue("true");
            b.updateComponentFromLogic(onOff);
            Assert.Equal("enabled", (string)JObject.Parse(b.getInfo())["pluginStatus"]);
        }

        [Fact]
        public void Eiscp_drives_the_receiver_and_its_parameters_follow_the_receiver()
        {
            using (EiscpReceiver rx = new EiscpReceiver())
            {
                rx.Start();
                Func<string, object> eiscp = type => UserData(new { plugin = "eiscp", ip = "127.0.0.1", port = rx.Port.ToString(), type = type }, new { min = "0", max = "100" });
                string project = Project(Param(30, "switch", eiscp("onoff")), Param(31, "slider", eiscp("volume")),
                    Param(32, "switch", eiscp("mute")), Param(33, "combo", eiscp("sources")));
                using (EveStandIn eve = StartProgram(project, new Eiscp_Plugin.Eiscp_Plugin()))
                {
                    Eiscp_Plugin.Eiscp_Base b = Base<Eiscp_Plugin.Eiscp_Base>("Eiscp_Base");

                    // the state asked for on connection reaches the parameters: volume 0x20, input FM
                    Assert.NotNull(eve.WaitWrite(31, v => Near(v, 0.32)));
                    Assert.NotNull(eve.WaitWrite(33, v => v == "8"));

                    eve.Set(30, "1");
                    Assert.True(EveStandIn.WaitFor(() => rx.State("PWR") == "01"), "power");
                    eve.Set(31, "0.4");
                    Assert.True(EveStandIn.WaitFor(() => rx.State("MVL") == "28"), "volume");
                    eve.Set(33, "3");
                    Assert.True(EveStandIn.WaitFor(() => rx.State("SLI") == "10"), "input");

                    // a change made on the receiver itself
                    rx.PanelChange("AMT01");
                    Assert.NotNull(eve.WaitWrite(32, v => v == "1"));

                    AssertSettingsPage(b, "EiscpOnOff");
                }
            }
        }

        [Fact]
        public void Eiscp_server_uses_its_port_and_stop_closes_the_connection()
        {
            using (EiscpReceiver rx = new EiscpReceiver())
            {
                rx.Start();
                List<string> got = new List<string>();
                msEISCPServer server = new msEISCPServer("127.0.0.1", rx.Port);
                server.onMessage += m => { lock (got) got.Add(m); };
                server.Start();
                // the replies to the queries sent on connection, stripped of "!1" and the end characters
                Assert.True(EveStandIn.WaitFor(() => { lock (got) return got.Contains("PWR00") && got.Contains("MVL20"); }), "replies");
                Assert.Equal(1, rx.ClientCount);
                server.Stop();
                Assert.True(EveStandIn.WaitFor(() => rx.ClientCount == 0), "still connected");
            }
        }

        [Fact]
        public void Eiscp_server_with_a_host_name_that_does_not_resolve_creates_no_device()
        {
            msEISCPServer server = new msEISCPServer("ricevitore.invalid", 60128);
            server.Start();
            server.Stop();
        }

        [Fact]
        public void Bluestream_sends_the_whole_matrix_state_on_each_change()
        {
            using (HdmiMatrix matrix = new HdmiMatrix())
            {
                matrix.Start();
                string project = Project(
                    Param(70, "text", new { plugin = "bluestream", ip = "127.0.0.1", port = matrix.Port.ToString(), output1 = "71", output2 = "72", output3 = "73", output4 = "74",
                        output1en = "75", output2en = "76", output3en = "77", output4en = "78", onoff = "79", beep = "80" }),
                    Param(71, "combo"), Param(72, "combo"), Param(73, "combo"), Param(74, "combo"),
                    Param(75, "switch"), Param(76, "switch"), Param(77, "switch"), Param(78, "switch"), Param(79, "switch"), Param(80, "switch"));
                using (EveStandIn eve = StartProgram(project, new Bluestream_Plugin.Bluestream_Plugin()))
                {
                    Base<Bluestream_Plugin.Bluestream_Base>("Bluestream_Base");
                    Assert.Equal(0, matrix.Requests);   // configure() writes nothing to the selectors

                    eve.Set(71, "2");
                    Assert.True(EveStandIn.WaitFor(() => matrix.Outputs[0] == 3), matrix.Describe());
                    Assert.False(matrix.Power);
                    eve.Set(78, "1");
                    Assert.True(EveStandIn.WaitFor(() => matrix.Enabled[3]), matrix.Describe());
                    eve.Set(79, "1");
                    Assert.True(EveStandIn.WaitFor(() => matrix.Power), matrix.Describe());
                    Assert.Equal(new[] { 3, 1, 1, 1 }, matrix.Outputs);
                    Assert.Equal(new[] { false, false, false, true }, matrix.Enabled);
                }
            }
        }

        [Fact]
        public void Cec_runs_the_configured_ssh_commands_on_change()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cec-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string tv = "/tmp/cec-tv-" + Guid.NewGuid().ToString("N");
            Process sshd = SshdStandIn.Start(dir);
            try
            {
                object cec = new { plugin = "CEC", ip = "127.0.0.1", login = SshdStandIn.User, password = SshdStandIn.Password };
                string project = Project(
                    Param(40, "switch", UserData(JObject.FromObject(cec).Merge2(new { function = "switch", command_on = "echo on > " + tv, command_off = "echo off > " + tv }))),
                    Param(41, "combo", UserData(JObject.FromObject(cec).Merge2(new { function = "source", command_0 = "echo hdmi1 > " + tv, command_1 = "echo hdmi2 > " + tv, command_2 = "echo hdmi3 > " + tv, command_3 = "echo hdmi4 > " + tv }))));
                using (EveStandIn eve = StartProgram(project, new CEC_Plugin.CEC_Plugin()))
                {
                    Base<CEC_Plugin.CEC_Base>("CEC_Base");
                    eve.Set(40, "1");
                    Assert.True(EveStandIn.WaitFor(() => File.Exists(tv) && File.ReadAllText(tv).Trim() == "on", 20000), "command_on");
                    eve.Set(41, "2");
                    Assert.True(EveStandIn.WaitFor(() => File.ReadAllText(tv).Trim() == "hdmi3", 20000), "command_2");
                }
            }
            finally
            {
                try { sshd.Kill(); } catch (Exception) { }
                File.Delete(tv);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void IntesisWiFi_drives_the_gateway_from_the_clima_zone_and_feeds_back()
        {
            using (IntesisGateway gateway = new IntesisGateway())
            {
                gateway.Start();
                string project = Project(
                    Param(9100, "text", new { plugin = "clima", onoff = "9101", temperature = "9102", thermostat = "9103", mode = "9104", fanspeed = "9105", vvanepos = "9106", hvanepos = "9107",
                        season = "None", timedthermostat = "None", workingstatus = "None", workingspeed = "None", on = "None", off = "None" }),
                    Param(9101, "switch"), Param(9102, "text"), Param(9103, "thermostat"), Param(9104, "combo"), Param(9105, "combo"), Param(9106, "combo"), Param(9107, "combo"),
                    Param(9110, "text", new { plugin = "intesiswifi", ip = "127.0.0.1", port = gateway.Port.ToString(), clima = "9100",
                        model = "9111", mac = "9112", ipfeedback = "9113", protocol = "9114", version = "9115", rssi = "9116", error = "9117", connected = "9118" }),
                    Param(9111, "text"), Param(9112, "text"), Param(9113, "text"), Param(9114, "text"), Param(9115, "text"), Param(9116, "text"), Param(9117, "text"), Param(9118, "switch"));
                using (EveStandIn eve = StartProgram(project, new Clima_Plugin.Clima_Plugin(), new IntesisWiFi_Plugin.IntesisWiFi_Plugin()))
                {
                    Base<IntesisWiFi_Plugin.IntesisWiFi_Base>("IntesisWiFi_Base");

                    // connection, identity and the polled state reach the parameters
                    Assert.NotNull(eve.WaitWrite(9118, v => v == "1"));
                    Assert.NotNull(eve.WaitWrite(9111, v => v == gateway.Model));
                    Assert.NotNull(eve.WaitWrite(9102, v => v == "23"));

                    eve.Set(9104, "4");
                    Assert.True(EveStandIn.WaitFor(() => gateway.State("MODE") == "COOL"), "mode");
                    eve.Set(9105, "3");
                    Assert.True(EveStandIn.WaitFor(() => gateway.State("FANSP") == "3"), "fan");
                    eve.Set(9101, "1");
                    Assert.True(EveStandIn.WaitFor(() => gateway.State("ONOFF") == "ON"), "on/off");

                    // a change made on the unit itself
                    gateway.UnitChange("VANEUD", "SWING");
                    Assert.NotNull(eve.WaitWrite(9106, v => v == "10"));
                }
            }
        }

        [Fact]
        public void IPCameraImage_downloads_the_frame_with_the_credentials_of_the_url()
        {
            using (IpCamera camera = new IpCamera { User = "admin", Password = "segreta" })
            {
                camera.Start();
                string project = Project(
                    Param(50, "text", new { plugin = "ipcameraimage", imagepath = "http://admin:segreta@127.0.0.1:" + camera.Port + camera.Path }),
                    Param(51, "text", new { plugin = "ipcameraimage", imagepath = "http://admin:sbagliata@127.0.0.1:" + camera.Port + camera.Path }));
                using (EveStandIn eve = StartProgram(project, new IPCameraImage_Plugin.IPCameraImage_Plugin()))
                {
                    IPCameraImage_Plugin.IPCameraImage_Base b = Base<IPCameraImage_Plugin.IPCameraImage_Base>("IPCameraImage_Base");
                    IPCameraImage.widgetFunction good = b.widgets.Single(w => w.mainComponent.parameterID == 50);
                    IPCameraImage.widgetFunction bad = b.widgets.Single(w => w.mainComponent.parameterID == 51);

                    byte[] jpeg = good.getImage();
                    Assert.Equal(camera.LastFrame, jpeg);
                    Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2).ToArray());
                    Assert.Empty(bad.getImage());

                    AssertSettingsPage(b, "IPCameraImageOnOff");
                }
            }
        }

        [Fact]
        public void DinaCloud_puts_the_text_at_the_url_into_its_parameter()
        {
            using (TextValueServer web = new TextValueServer { Value = "21.5" })
            {
                web.Start();
                string project = Project(Param(60, "text", UserData(new { plugin = "dinacloud", url = "http://127.0.0.1:" + web.Port + web.Path })));
                using (EveStandIn eve = StartProgram(project, new DinaCloud_Plugin.Dina_Plugin()))
                {
                    DinaCloud_Plugin.DinaCloud_Base b = Base<DinaCloud_Plugin.DinaCloud_Base>("DinaCloud_Base");
                    try
                    {
                        Assert.NotNull(eve.WaitWrite(60, v => v == "21.5"));
                        AssertSettingsPage(b, "DinaCloudOnOff");
                    }
                    finally
                    {
                        Stop(Field(b, "th_checker"));
                    }
                }
            }
        }

        [Fact]
        public void LiveTouch_keys_toggle_a_switch_and_pulse_a_button()
        {
            string project = Project(Param(90, "switch"), Param(91, "pulse"), Param(92, "text", new { plugin = "livetouch", cmp0 = "90", cmp1 = "91" }));
            using (EveStandIn eve = StartProgram(project, new LiveTouch_Plugin.LiveTouch_Plugin()))
            {
                LiveTouch_Plugin.LiveTouch_Base b = Base<LiveTouch_Plugin.LiveTouch_Base>("LiveTouch_Base");
                using (System.Net.Sockets.UdpClient keypad = new System.Net.Sockets.UdpClient())
                {
                    Action<string> press = code =>
                    {
                        byte[] d = System.Text.Encoding.UTF8.GetBytes("{\"code\":\"" + code + "\"}");
                        keypad.Send(d, d.Length, "127.0.0.1", 30000);
                    };
                    // the key server starts on its own thread: press until the first key is taken
                    Assert.True(EveStandIn.WaitFor(() => { press("2"); return eve.WaitWrite(90, v => v == "1", 200) != null; }), "key 1");
                    press("3");
                    Assert.NotNull(eve.WaitWrite(91, v => v == "1"));
                    Assert.NotNull(eve.WaitWrite(91, v => v == "0"));
                    // a key fires once per second at most: wait until it is taken again, then toggle back
                    System.Threading.Thread.Sleep(1300);
                    press("2");
                    Assert.NotNull(eve.WaitWrite(90, v => v == "0"));
                }
                AssertSettingsPage(b, "LiveTouchOnOff");
            }
        }

        static string OnvifRequest(Dictionary<string, string> parameters)
        {
            return new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.Onvif, ELogicDataTunnelCommandType.Request, LogicDataTunnelProtocol.EVEManagerID,
                LogicDataTunnelProtocol.EVELogicID, "0", parameters).ToString();
        }

        /// <summary>The decoded parameter of an Onvif response the program wrote on the tunnel, or null.</summary>
        static string OnvifReply(string written, string key)
        {
            LogicDataTunnelProtocol p = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(written, LogicDataTunnelProtocol.EVEManagerID);
            if (p == null || p.command != ELogicDataTunnelCommandType.Response || p.parameters == null || !p.parameters.ContainsKey(key))
                return null;
            return LogicDataTunnelProtocol.DecodeBase64(p.parameters[key]);
        }

        [Fact]
        public void Onvif_finds_the_camera_and_reads_its_profiles_over_the_tunnel()
        {
            using (OnvifCamera camera = new OnvifCamera { User = "admin", Password = "segreta" })
            {
                camera.Start();
                camera.StartDiscovery();
                using (EveStandIn eve = StartProgram(Project(Param((int)Tunnel, "text")), new Onvif_Plugin.Onvif_Plugin()))
                {
                    Onvif_Plugin.Onvif_Base b = Base<Onvif_Plugin.Onvif_Base>("Onvif_Base");
                    try
                    {
                        eve.Set(Tunnel, OnvifRequest(new Dictionary<string, string> { { "getcameras", "" } }));
                        EveServer.Written found = eve.WaitWrite(Tunnel, v => OnvifReply(v, "camera") != null, 15000);
                        Assert.NotNull(found);
                        JObject cam = JObject.Parse(OnvifReply(found.value, "camera"));
                        Assert.Equal("127.0.0.1", (string)cam["camera"]["ip"]);
                        Assert.Equal(camera.Name, (string)cam["camera"]["name"]);
                    }
                    finally
                    {
                        Stop(Field(b, "_onvifDiscovery"));
                    }

                    string ip = "127.0.0.1:" + camera.Port;
                    eve.Set(Tunnel, OnvifRequest(new Dictionary<string, string> { { "profiles", "" }, { "ip", ip }, { "username", "admin" }, { "password", "segreta" } }));
                    EveServer.Written answer = eve.WaitWrite(Tunnel, v => OnvifReply(v, "profiles") != null, 15000);
                    Assert.NotNull(answer);
                    JObject profiles = JObject.Parse(OnvifReply(answer.value, "profiles"));
                    Assert.Equal(new[] { "Profile_1", "Profile_2" }, profiles["profiles"].Select(p => (string)p["name"]).ToArray());
                    Assert.Equal("rtsp://127.0.0.1:554/Profile_2", (string)profiles["profiles"][1]["url"]);
                    Assert.Equal("640", (string)profiles["profiles"][1]["width"]);
                    Assert.Equal("JPEG", (string)profiles["profiles"][1]["videoEncoder"]);
                    Assert.Equal("http://" + ip + "/onvif/snapshot/Profile_1", (string)profiles["snapshotUrl"]);

                    // a wrong password: the camera refuses, the answer is the error
                    lock (eve.Server.Writes) eve.Server.Writes.Clear();
                    eve.Set(Tunnel, OnvifRequest(new Dictionary<string, string> { { "profiles", "" }, { "ip", ip }, { "username", "admin" }, { "password", "x" } }));
                    answer = eve.WaitWrite(Tunnel, v => OnvifReply(v, "profiles") != null, 15000);
                    Assert.Equal("{\"onvif_message\":\"error\"}", OnvifReply(answer.value, "profiles"));

                    AssertSettingsPage(b, "OnvifOnOff");
                }
            }
        }

        [Fact]
        public void Onvif_discovery_cameras_can_be_enumerated_while_a_new_camera_is_found()
        {
            using (OnvifCamera camera = new OnvifCamera())
            {
                camera.Start();
                camera.StartDiscovery();
                msOnvifDiscovery discovery = new msOnvifDiscovery(1000);
                System.Threading.ManualResetEvent found = new System.Threading.ManualResetEvent(false);
                discovery.onMessage += delegate (string message) { found.Set(); };
                discovery.Start();
                try
                {
                    // the first probe goes out a second after Start, so the enumeration begins before the camera is added
                    using (Dictionary<string, msOnvifCamera>.Enumerator cameras = discovery.GetCameras().GetEnumerator())
                    {
                        Assert.True(found.WaitOne(15000));
                        Assert.False(cameras.MoveNext());
                    }
                }
                finally
                {
                    discovery.Stop();
                }
            }
        }

        [Fact]
        public void Onvif_moves_send_the_pan_or_tilt_velocity_of_their_direction()
        {
            using (OnvifCamera camera = new OnvifCamera { User = "admin", Password = "segreta" })
            {
                camera.Start();
                msOnvifCamera cam = new msOnvifCamera("", "127.0.0.1:" + camera.Port);
                cam.InitUsernamePassword("admin", "segreta");
                foreach (EmsPTZDirection d in new[] { EmsPTZDirection.Up, EmsPTZDirection.Down, EmsPTZDirection.Left, EmsPTZDirection.Right })
                    cam.Move(d);
                Assert.Equal(new[] { "0 1", "0 -1", "-1 0", "1 0" }, camera.Moves.ToArray());
            }
        }
    }

    static class JObjectMerge
    {
        public static JObject Merge2(this JObject a, object b)
        {
            a.Merge(JObject.FromObject(b));
            return a;
        }
    }

    /// <summary>
    /// Debian's sshd on 127.0.0.1:22 of the test's network namespace, with its own host key and
    /// configuration in a temporary folder, and the test user (created when missing).
    /// </summary>
    static class SshdStandIn
    {
        public const string User = "cectest";
        public const string Password = "cectest";

        static void Run(string file, string args, string input = null)
        {
            ProcessStartInfo si = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardInput = input != null };
            using (Process p = Process.Start(si))
            {
                if (input != null)
                {
                    p.StandardInput.Write(input);
                    p.StandardInput.Close();
                }
                p.WaitForExit();
            }
        }

        public static Process Start(string dir)
        {
            Assert.True(File.Exists("/usr/sbin/sshd"), "openssh-server is not installed");
            if (!File.ReadAllText("/etc/passwd").Contains("\n" + User + ":"))
            {
                Run("useradd", "-M -s /bin/sh " + User);
                Run("chpasswd", "", User + ":" + Password + "\n");
            }
            Directory.CreateDirectory("/run/sshd");
            string key = Path.Combine(dir, "host_ed25519");
            Run("ssh-keygen", "-q -t ed25519 -N \"\" -f " + key);
            string config = Path.Combine(dir, "sshd_config");
            File.WriteAllText(config, "ListenAddress 127.0.0.1\nPort 22\nHostKey " + key + "\nPasswordAuthentication yes\nKbdInteractiveAuthentication no\nUsePAM no\nPidFile " + Path.Combine(dir, "sshd.pid") + "\n");
            Process sshd = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", "-D -f " + config + " -E " + Path.Combine(dir, "sshd.log")) { UseShellExecute = false });
            Assert.True(EveStandIn.WaitFor(() =>
            {
                using (System.Net.Sockets.TcpClient c = new System.Net.Sockets.TcpClient())
                {
                    c.Connect("127.0.0.1", 22);
                    return true;
                }
            }), "sshd did not start");
            return sshd;
        }
    }
}
