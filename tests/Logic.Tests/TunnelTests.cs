using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using GarvoTix;
using Logic.Components.EVE;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Logic.Tests
{
    /// <summary>
    /// Data-tunnel plug-ins (Alexa, Bot, Goto, Form, FingerPrint, RGBSwitch, CyroVo/Brivivik): each
    /// plug-in is set up as Main does against EVE Base on the EVE stand-in, whose project carries the
    /// plug-in's settings; requests are LogicDataTunnelProtocol JSON written on the tunnel parameter
    /// 999998 (system messages on the shell parameter 999999). FingerPrint talks to the reader
    /// stand-in on 127.0.0.1:21: run inside ../shared/netns-run.sh (as root).
    /// </summary>
    [Collection("EVE")]
    public class TunnelTests
    {
        const uint Tunnel = 999998;
        const uint Shell = 999999;

        static JObject Param(int id, string type, object customData = null)
        {
            return new JObject
            {
                ["UId"] = id.ToString(),
                ["type"] = type,
                ["name"] = "Casa.Tunnel.P" + id,
                ["usertitle"] = "P" + id,
                ["customData"] = customData == null ? "" : JObject.FromObject(customData).ToString(Formatting.None),
                ["tags"] = "",
                ["icons"] = new JArray()
            };
        }

        /// <summary>customData carrying a "userdata" JSON text (lookups by userData plugin and uid).</summary>
        static object UserData(string plugin, string uid, object extra = null)
        {
            JObject cd = extra == null ? new JObject() : JObject.FromObject(extra);
            cd["userdata"] = new JObject { ["plugin"] = plugin, ["uid"] = uid }.ToString(Formatting.None);
            return cd;
        }

        static string Project(params JObject[] components)
        {
            JObject p = JObject.Parse(EveStandIn.DefaultProjectJson);
            p["Components"] = new JArray(new[] { Param((int)Tunnel, "text"), Param((int)Shell, "text") }.Concat(components));
            return p.ToString();
        }

        /// <summary>EVE Base on the stand-in (parameters holding the given values), then the plug-ins as Main sets them up.</summary>
        static EveStandIn StartProgram(string project, Dictionary<uint, string> values, params PlugIn[] plugins)
        {
            EVESuperBase.searchList.Clear();
            EveStandIn eve = EveStandIn.Start(project);
            if (values != null)
                foreach (var v in values) eve.Set(v.Key, v.Value);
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

        static string Request(ELogicDataTunnelPluginType plugin, string sender, string reference, params string[] keyValues)
        {
            var parameters = new Dictionary<string, string>();
            for (int i = 0; i < keyValues.Length; i += 2) parameters.Add(keyValues[i], keyValues[i + 1]);
            return new LogicDataTunnelProtocol(plugin, ELogicDataTunnelCommandType.Request, sender, LogicDataTunnelProtocol.EVELogicID, reference, parameters).ToString();
        }

        static int WriteCount(EveStandIn eve)
        {
            lock (eve.Server.Writes) return eve.Server.Writes.Count;
        }

        /// <summary>A value the program writes on the parameter after the first <paramref name="after"/> writes.</summary>
        static string WaitWriteAfter(EveStandIn eve, int after, uint id, Func<string, bool> match, int ms = 10000)
        {
            string found = null;
            EveStandIn.WaitFor(() =>
            {
                lock (eve.Server.Writes)
                    found = eve.Server.Writes.Skip(after).Where(w => w.id == id && match(w.value)).Select(w => w.value).FirstOrDefault();
                return found != null;
            }, ms);
            return found;
        }

        /// <summary>The decoded parameter of the first tunnel message (to anyone) written after <paramref name="after"/>.</summary>
        static string TunnelAnswer(EveStandIn eve, int after, string key, Func<LogicDataTunnelProtocol, bool> match = null, int ms = 10000)
        {
            string answer = null;
            WaitWriteAfter(eve, after, Tunnel, v =>
            {
                JObject j;
                try { j = JObject.Parse(v); } catch (JsonException) { return false; }
                LogicDataTunnelProtocol p = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(v, (string)j["receiver"]);
                if (p == null || !p.parameters.ContainsKey(key) || (match != null && !match(p))) return false;
                answer = LogicDataTunnelProtocol.DecodeBase64(p.parameters[key]);
                return true;
            }, ms);
            return answer;
        }

        static bool Near(string written, double expected)
        {
            double d;
            return double.TryParse(written, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && Math.Abs(d - expected) < 0.01;
        }

        static string Alexa(string room, string device, string action, string value)
        {
            string json = JsonConvert.SerializeObject(new { roomname = room, device = device, action = action, value = value });
            return Request(ELogicDataTunnelPluginType.Alexa, LogicDataTunnelProtocol.EVECloudID, "alexa1", "alexa", json);
        }

        [Fact]
        public void Alexa_voice_command_sets_the_slider_of_room_and_device_and_acks()
        {
            string project = Project(
                Param(50, "slider", new { min = "0", max = "1000" }),
                Param(51, "text", new { plugin = "ALEXACommand", placement_en = "Living Room", device_en = "Ceiling-Lamp", placement_de = "", device_de = "", component = "50" }));
            using (EveStandIn eve = StartProgram(project, null, new Alexa_Plugin.Alexa_Plugin()))
            {
                Alexa_Plugin.Alexa_Base b = Base<Alexa_Plugin.Alexa_Base>("Alexa_Base");
                AssertSettingsPage(b, "AlexaOnOff");

                // the slider's range is 0..1000 (per mille, as EVE sliders are); the server gets 0..1
                int before = WriteCount(eve);
                eve.Set(Tunnel, Alexa("living room", "ceiling lamp", "set", "400"));
                Assert.NotNull(WaitWriteAfter(eve, before, 50, v => Near(v, 0.4)));
                Assert.Equal("true", TunnelAnswer(eve, before, "ack"));

                // an unknown device still gets an answer, ack false
                before = WriteCount(eve);
                eve.Set(Tunnel, Alexa("kitchen", "lamp", "set", "40"));
                Assert.Equal("false", TunnelAnswer(eve, before, "ack"));
            }
        }

        [Fact]
        public void Alexa_colour_by_name_keeps_full_brightness_then_a_number_sets_the_brightness()
        {
            string project = Project(
                Param(52, "color"),
                Param(53, "text", new { plugin = "ALEXACommand", placement_en = "Kitchen", device_en = "Strip", placement_de = "", device_de = "", component = "52" }));
            using (EveStandIn eve = StartProgram(project, null, new Alexa_Plugin.Alexa_Plugin()))
            {
                Base<Alexa_Plugin.Alexa_Base>("Alexa_Base");

                // red (RRGGBBAA FF0000FF) on a light that is off is shown at full brightness;
                // the EVE colour holds the bytes in reverse order: 0xFF0000FF
                int before = WriteCount(eve);
                eve.Set(Tunnel, Alexa("kitchen", "strip", "set", "red"));
                Assert.NotNull(WaitWriteAfter(eve, before, 52, v => v == 0xFF0000FFu.ToString()));

                // a number: same hue, brightness 50% -> RRGGBBAA 800000FF -> EVE 0xFF000080
                before = WriteCount(eve);
                eve.Set(Tunnel, Alexa("kitchen", "strip", "set", "50"));
                Assert.NotNull(WaitWriteAfter(eve, before, 52, v => v == 0xFF000080u.ToString()));
                Assert.Equal("true", TunnelAnswer(eve, before, "ack"));
            }
        }

        [Fact]
        public void Alexa_german_grey_and_steel_blue_give_those_colours()
        {
            string project = Project(
                Param(52, "color"),
                Param(53, "text", new { plugin = "ALEXACommand", placement_en = "Kitchen", device_en = "Strip", placement_de = "", device_de = "", component = "52" }));
            using (EveStandIn eve = StartProgram(project, null, new Alexa_Plugin.Alexa_Plugin()))
            {
                Base<Alexa_Plugin.Alexa_Base>("Alexa_Base");
                // hue and saturation of the colour at the light's brightness (full): grey 808080 -> FFFFFF,
                // then steel blue 4682B4 -> 63B8FF (EVE 0xFFFFB863), not cadet blue or alice blue
                int before = WriteCount(eve);
                eve.Set(Tunnel, Alexa("kitchen", "strip", "set", "grau"));
                Assert.NotNull(WaitWriteAfter(eve, before, 52, v => v == 0xFFFFFFFFu.ToString()));
                before = WriteCount(eve);
                eve.Set(Tunnel, Alexa("kitchen", "strip", "set", "stahlblau"));
                Assert.NotNull(WaitWriteAfter(eve, before, 52, v => v == 0xFFFFB863u.ToString()));
            }
        }

        [Fact]
        public void Alexa_dim_on_a_colour_sets_the_brightness()
        {
            string project = Project(
                Param(54, "color"),
                Param(55, "text", new { plugin = "ALEXACommand", placement_en = "Kitchen", device_en = "Strip", placement_de = "", device_de = "", component = "54" }));
            using (EveStandIn eve = StartProgram(project, new Dictionary<uint, string> { { 54, 0xFF0000FFu.ToString() } }, new Alexa_Plugin.Alexa_Plugin()))
            {
                Base<Alexa_Plugin.Alexa_Base>("Alexa_Base");

                // red at 50% -> RRGGBBAA 800000FF -> EVE 0xFF000080
                int before = WriteCount(eve);
                eve.Set(Tunnel, Alexa("kitchen", "strip", "dim", "50"));
                Assert.NotNull(WaitWriteAfter(eve, before, 54, v => v == 0xFF000080u.ToString()));
            }
        }

        [Fact]
        public void Bot_chat_action_sets_the_device_of_the_room_and_acks()
        {
            string project = Project(
                Param(60, "slider", new { min = "0", max = "1000", step = "100" }),
                Param(61, "text", new { device_it = "Luce", offset = "", component = "60" }),
                Param(62, "text", new { plugin = "botroom", placement_it = "Soggiorno", idbot = "bot1", botdevices = new[] { new { UId = "61" } } }));
            using (EveStandIn eve = StartProgram(project, null, new Bot_Plugin.Bot_Plugin()))
            {
                Bot_Plugin.Bot_Base b = Base<Bot_Plugin.Bot_Base>("Bot_Base");
                AssertSettingsPage(b, "BotOnOff");

                string bot = JsonConvert.SerializeObject(new { token = "bot1", actions = new[] { new { action = "set", device = "luce", room = "soggiorno", value = "40" } } });
                int before = WriteCount(eve);
                eve.Set(Tunnel, Request(ELogicDataTunnelPluginType.Bot, LogicDataTunnelProtocol.EVECloudID, "bot1", "bot", bot));
                Assert.NotNull(WaitWriteAfter(eve, before, 60, v => Near(v, 0.4)));
                Assert.Equal("True", TunnelAnswer(eve, before, "ack"));

                // "increase" without a value steps by the slider's step: 40% (as the field reports it) -> 50%
                eve.Set(60, "0.4");
                Assert.True(EveStandIn.WaitFor(() => Math.Abs(eve.Parameter(60).getValueAsDouble() - 400) < 0.5));
                bot = JsonConvert.SerializeObject(new { token = "bot1", actions = new[] { new { action = "aumentare", device = "luce" } } });
                before = WriteCount(eve);
                eve.Set(Tunnel, Request(ELogicDataTunnelPluginType.Bot, LogicDataTunnelProtocol.EVECloudID, "bot2", "bot", bot));
                Assert.NotNull(WaitWriteAfter(eve, before, 60, v => Near(v, 0.5)));
            }
        }

        [Fact]
        public void Bot_set_writes_the_requested_value_on_a_thermostat()
        {
            string project = Project(
                Param(63, "thermostat", new { max = "30" }),
                Param(64, "text", new { device_it = "Termostato", offset = "", component = "63" }),
                Param(65, "text", new { plugin = "botroom", placement_it = "Soggiorno", idbot = "bot1", botdevices = new[] { new { UId = "64" } } }));
            using (EveStandIn eve = StartProgram(project, new Dictionary<uint, string> { { 63, "20" } }, new Bot_Plugin.Bot_Plugin()))
            {
                Base<Bot_Plugin.Bot_Base>("Bot_Base");
                string bot = JsonConvert.SerializeObject(new { token = "bot1", actions = new[] { new { action = "impostare", device = "termostato", room = "soggiorno", value = "21" } } });
                int before = WriteCount(eve);
                eve.Set(Tunnel, Request(ELogicDataTunnelPluginType.Bot, LogicDataTunnelProtocol.EVECloudID, "bot1", "bot", bot));
                Assert.NotNull(WaitWriteAfter(eve, before, 63, v => Near(v, 21)));
            }
        }

        [Fact]
        public void Goto_moves_the_users_panels_while_the_trigger_holds_then_back_to_their_position()
        {
            string project = Project(
                Param(70, "switch"),
                Param(71, "text", new { plugin = "goto", menu_item_id = "2", tab_item_id = "3", users = "[\"admin\"]", triggerComponent = "70", condition = "equal", checkValue = "1", viewtime = "1" }));
            using (EveStandIn eve = StartProgram(project, null, new Goto_Plugin.Goto_Plugin()))
            {
                Goto_Plugin.Goto_Base b = Base<Goto_Plugin.Goto_Base>("Goto_Base");
                AssertSettingsPage(b, "GotoOnOff");

                // the panel tells the program where the user is (addressed to the program)
                eve.Set(Tunnel, Request(ELogicDataTunnelPluginType.GoTo, "panel1", "goto", "actualPosition", "[5,6]", "user", "admin"));

                int before = WriteCount(eve);
                eve.Set(70, "1");
                JObject go = JObject.Parse(TunnelAnswer(eve, before, "response", p => p.receiverID == LogicDataTunnelProtocol.EVEBroadcastID));
                Assert.Equal("2", (string)go["x"]);
                Assert.Equal("3", (string)go["y"]);
                Assert.Equal("admin", (string)go["users"][0]);

                before = WriteCount(eve);
                eve.Set(70, "0");
                Assert.NotNull(TunnelAnswer(eve, before, "response", p => LogicDataTunnelProtocol.DecodeBase64(p.parameters["response"]).Contains("\"x\":\"5\",\"y\":\"6\"")));
            }
        }

        [Fact]
        public void Goto_sends_the_newest_position_to_the_users_of_its_own_entry()
        {
            string project = Project(
                Param(72, "switch"),
                Param(73, "switch"),
                Param(74, "text", new { plugin = "goto", menu_item_id = "2", tab_item_id = "3", users = "[\"admin\"]", triggerComponent = "72", condition = "equal", checkValue = "1", viewtime = "30" }),
                Param(75, "text", new { plugin = "goto", menu_item_id = "4", tab_item_id = "5", users = "[\"guest\"]", triggerComponent = "73", condition = "equal", checkValue = "1", viewtime = "30" }));
            using (EveStandIn eve = StartProgram(project, null, new Goto_Plugin.Goto_Plugin()))
            {
                Base<Goto_Plugin.Goto_Base>("Goto_Base");
                int before = WriteCount(eve);
                eve.Set(72, "1");
                Assert.NotNull(TunnelAnswer(eve, before, "response"));
                before = WriteCount(eve);
                eve.Set(73, "1");
                JObject go = JObject.Parse(TunnelAnswer(eve, before, "response", p => p.receiverID == LogicDataTunnelProtocol.EVEBroadcastID));
                Assert.Equal("4", (string)go["x"]);
                Assert.Equal("guest", (string)go["users"][0]);
            }
        }

        class FormLogic : formBaseLogic
        {
            public msFormModel form;
            public bool opened;
            public readonly System.Threading.ManualResetEvent done = new System.Threading.ManualResetEvent(false);
            public FormLogic(string id) : base(id) { }
            public override void ExecuteLogic(msFormModel f) { form = f; done.Set(); }
            public override void OnOpenAction() { opened = true; done.Set(); }
        }

        [Fact]
        public void Form_request_reaches_the_form_logic_subscribed_for_it()
        {
            using (EveStandIn eve = StartProgram(Project(Param(80, "switch")), null, new Form_Plugin.Form_Plugin()))
            {
                Form_Plugin.Form_Base b = Base<Form_Plugin.Form_Base>("Form_Base");
                AssertSettingsPage(b, "FormOnOff");
                FormLogic logic = new FormLogic("form1");
                Assert.True(Form_Plugin.Form_Base.Subscribe("form1", logic));
                Assert.False(Form_Plugin.Form_Base.Subscribe("form1", new FormLogic("form1")));
                try
                {
                    eve.Set(Tunnel, Request(ELogicDataTunnelPluginType.Form, "panel7", "form1", "open", "1"));
                    Assert.True(logic.done.WaitOne(10000) && logic.opened, "OnOpenAction");
                    logic.done.Reset();

                    eve.Set(Tunnel, Request(ELogicDataTunnelPluginType.Form, "panel7", "form1",
                        "pressedButton", "3", "isReset", "false", "components", "[{\"id\":\"80\",\"isChanged\":true},{\"id\":\"81\",\"isChanged\":false}]"));
                    Assert.True(logic.done.WaitOne(10000), "ExecuteLogic");
                    Assert.Equal("form1", logic.form.uid);
                    Assert.Equal(3, logic.form.pressedButton);
                    Assert.Equal("panel7", logic.form.clientID);
                    Assert.Equal(new[] { "80:True", "81:False" }, logic.form.components.Select(c => c.id + ":" + c.isChanged));
                }
                finally
                {
                    Assert.True(Form_Plugin.Form_Base.Unsubscribe("form1", logic));
                }
                // no longer subscribed: a request for it reaches nobody
                logic.done.Reset();
                eve.Set(Tunnel, Request(ELogicDataTunnelPluginType.Form, "panel7", "form1", "pressedButton", "3"));
                Assert.False(logic.done.WaitOne(1500));
            }
        }

        [Fact]
        public void FingerPrint_enrols_a_finger_by_form_and_the_finger_starts_its_scenario()
        {
            string db = System.IO.Path.Combine(PlugIn.exeFolder(), "plugins", "FingerPrint", "config", "plugindb.sqlite");
            if (System.IO.File.Exists(db)) System.IO.File.Delete(db);
            using (FingerPrintReader.Reader reader = new FingerPrintReader.Reader())
            {
                reader.Start(21, IPAddress.Loopback);
                string project = Project(
                    Param(90, "text", new { plugin = "Callerio", ip = "127.0.0.1", uuid = "fp1", linkedComponents = "[{\"UId\":\"93\"}]", enroll = "enrol1", delete = "delete1" }),
                    Param(91, "combo", UserData("callerio", "enrol1_fingerSelector")),
                    Param(92, "switch", UserData("callerio", "enrol1_userTypeSelector")),
                    Param(95, "combo", UserData("callerio", "enrol1_remoteScenarioSelector")),
                    Param(96, "combo", UserData("callerio", "enrol1_releAssociatedSelector")),
                    Param(93, "text", new { input = "94" }),
                    Param(94, "switch"));
                var values = new Dictionary<uint, string> { { 91, "5" } };
                using (EveStandIn eve = StartProgram(project, values, new Form_Plugin.Form_Plugin(), new FingerPrint_Plugin.FingerPrint_Plugin()))
                {
                    FingerPrint_Plugin.FingerPrint_Base b = Base<FingerPrint_Plugin.FingerPrint_Base>("FingerPrint_Base");
                    Base<Form_Plugin.Form_Base>("Form_Base");
                    AssertSettingsPage(b, "FingerPrintOnOff");
                    Assert.True(reader.WaitClient(10000), "reader not connected");
                    System.Threading.Thread.Sleep(500);

                    // the enrol form's button 3: finger 5, user, relay 1, first linked scenario
                    int before = WriteCount(eve);
                    eve.Set(Tunnel, Request(ELogicDataTunnelPluginType.Form, "panel7", "enrol1", "pressedButton", "3"));
                    Assert.Equal("Finger enroll done", TunnelAnswer(eve, before, "message", p => p.receiverID == "panel7", 20000));
                    lock (reader.Fingers) Assert.Equal(new[] { 0, 1 }, reader.Fingers[5]);

                    // the finger on the reader starts scenario 93, which pulses its input 94
                    before = WriteCount(eve);
                    Assert.True(reader.Touch(5));
                    Assert.NotNull(WaitWriteAfter(eve, before, 94, v => v == "1", 15000));
                    Assert.NotNull(WaitWriteAfter(eve, before, 94, v => v == "0"));
                }
            }
        }

        [Fact]
        public void FingerPrint_re_enrol_replaces_the_scenario_and_delete_all_drops_the_links()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fp-links.sqlite");
            if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
            SQLite.SQLiteAsyncConnection db = new SQLite.SQLiteAsyncConnection(path);
            db.CreateTableAsync<msFingerActionDB>().Wait();
            using (FingerPrintReader.Reader reader = new FingerPrintReader.Reader())
            {
                reader.Start(21, IPAddress.Loopback);
                msFingerPrintServer server = new msFingerPrintServer("127.0.0.1", "fp2", db, new List<string> { "A", "B" });
                List<string> started = new List<string>();
                server.onActivateScenario += id => { lock (started) started.Add(id); };
                server.Init();
                Assert.True(reader.WaitClient(10000), "reader not connected");
                Assert.True(EveStandIn.WaitFor(() => server.EnrollFinger(5, EmsFingerType.User, 1, 0)));

                // finger 5 enrolled again with the second scenario: only that one starts
                Assert.True(server.EnrollFinger(5, EmsFingerType.User, 1, 1));
                Assert.True(reader.Touch(5));
                Assert.True(EveStandIn.WaitFor(() => { lock (started) return started.Contains("B"); }));
                lock (started) Assert.Equal(new[] { "B" }, started);

                // after delete all no finger of this reader keeps a scenario
                Assert.True(server.DeleteAllFingers());
                Assert.Equal(0, db.Table<msFingerActionDB>().CountAsync().Result);
            }
            db.CloseAsync().Wait();
        }

        [Fact]
        public void FingerPrint_without_a_reader_refuses_at_once()
        {
            // no bridge (address not parsed): the guard refuses instead of using the missing bridge
            msFingerPrintServer noBridge = new msFingerPrintServer("reader.local", "x", null, new List<string>());
            Assert.False(noBridge.EnrollFinger(5, EmsFingerType.User, 1, 0));
            Assert.False(noBridge.DeleteFinger(5));
            // a bridge that never connected: refused without waiting for an answer
            msFingerPrintServer offline = new msFingerPrintServer("127.0.0.1", "x", null, new List<string>());
            DateTime start = DateTime.Now;
            Assert.False(offline.EnrollFinger(5, EmsFingerType.User, 1, 0));
            Assert.False(offline.DeleteAllFingers());
            Assert.True((DateTime.Now - start).TotalSeconds < 5);
        }

        [Fact]
        public void RGBSwitch_off_stores_the_colour_and_on_restores_it_by_switch_and_by_tunnel()
        {
            string project = Project(Param(100, "color", new { plugin = "rgb", @switch = "101" }), Param(101, "switch"));
            using (EveStandIn eve = StartProgram(project, null, new RGBSwitch_Plugin.RGBSwitch_Plugin()))
            {
                Base<RGBSwitch_Plugin.RGBSwitch_Base>("RGBSwitch_Base");
                string colour = 0xFF00FF00u.ToString();
                eve.Set(100, colour);
                Assert.True(EveStandIn.WaitFor(() => eve.Parameter(100).getValueAsString() == colour));

                int before = WriteCount(eve);
                eve.Set(101, "1");
                eve.Set(101, "0");
                Assert.NotNull(WaitWriteAfter(eve, before, 100, v => v == "0"));
                before = WriteCount(eve);
                eve.Set(101, "1");
                Assert.NotNull(WaitWriteAfter(eve, before, 100, v => v == colour));

                before = WriteCount(eve);
                eve.Set(Tunnel, Request(ELogicDataTunnelPluginType.RGBLight, LogicDataTunnelProtocol.EVEManagerID, "100", "switchValue", "false"));
                Assert.NotNull(WaitWriteAfter(eve, before, 100, v => v == "0"));
                before = WriteCount(eve);
                eve.Set(Tunnel, Request(ELogicDataTunnelPluginType.RGBLight, LogicDataTunnelProtocol.EVEManagerID, "100", "switchValue", "true"));
                Assert.NotNull(WaitWriteAfter(eve, before, 100, v => v == colour));
            }
        }

        [Fact]
        public void CyroVo_group_form_switches_its_coolers_off_and_bus_errors_reach_the_unit()
        {
            List<JObject> ps = new List<JObject>
            {
                Param(110, "text", UserData("brivivik_unit", "unit1", new
                {
                    plugin = "artecoraffrescatore", indirizzo = "1", onoff = "111", gruppo = "112", statoVentola = "113", busError = "114"
                })),
                Param(111, "switch"), Param(112, "combo"), Param(113, "text"), Param(114, "text"),
                Param(120, "text", UserData("brivivik_gruppo_1", "Impostazioni")),
                Param(121, "switch", UserData("brivivik_gruppo_1", "OnOff")),
            };
            // the unit's bus parameters, in the order the unit looks them up, up to the power command (139)
            string[] bus = { "Slow_fill", "Overflow", "Slow_drain", "Fan", "Inlet_valve", "Drain_valve", "Water_low", "Water_medium", "Water_high", "Inlet_temperature", "Address_code", "Power" };
            for (int i = 0; i < bus.Length; i++)
                ps.Add(Param(128 + i, "switch", UserData("brivivik_raffrescatore_" + bus[i] + "1", "r1")));
            JObject unit = ps[0];
            JObject cd = JObject.Parse((string)unit["customData"]);
            cd["userdata"] = "{\"plugin\":\"brivivik_unit\",\"uid\":\"unit1\",\"gateway\":\"gw1\"}";
            unit["customData"] = cd.ToString(Formatting.None);

            var values = new Dictionary<uint, string> { { 112, "1" }, { 139, "1" }, { 111, "1" } };
            using (EveStandIn eve = StartProgram(Project(ps.ToArray()), values, new Form_Plugin.Form_Plugin(), new CyroVo.CyroVo()))
            {
                Base<CyroVo.Brivivik_Base>("Brivivik_Base");
                Base<Form_Plugin.Form_Base>("Form_Base");

                // the group's form: OnOff (121, off) changed, button 3
                int before = WriteCount(eve);
                eve.Set(Tunnel, Request(ELogicDataTunnelPluginType.Form, "panel7", "120", "pressedButton", "3", "components", "[{\"id\":\"121\",\"isChanged\":true}]"));
                Assert.NotNull(WaitWriteAfter(eve, before, 139, v => v == "0"));
                Assert.NotNull(WaitWriteAfter(eve, before, 113, v => v == "Spenta"));
                Assert.NotNull(WaitWriteAfter(eve, before, 111, v => v == "0"));

                // a bus error of this gateway and unit on the shell parameter is shown on the unit
                before = WriteCount(eve);
                eve.Set(Shell, "{\"src\":\"eve\",\"ctx\":\"ModbusRtuSystem\",\"data\":{\"countRegisters\":\"1\",\"unit\":\"1\",\"gateway\":\"gw1\",\"error\":\"timeout\"}}");
                Assert.NotNull(WaitWriteAfter(eve, before, 114, v => v == "timeout"));
            }
        }
    }
}
