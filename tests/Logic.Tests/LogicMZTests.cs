using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GarvoTix;
using Logic.Components.EVE;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Logic.Tests
{
    /// <summary>
    /// Built-in logic plug-ins M-Z: each is set up as Main does (Init, Setup, initAfterConfigLoad)
    /// against EVE Base on the EVE stand-in, whose project carries the plug-in's settings in the
    /// parameters' customData (or userdata, or tags).
    /// </summary>
    [Collection("EVE")]
    public class LogicMZTests
    {
        private static string EntryDir
        {
            get { return PlugIn.exeFolder(); }
        }

        private static JObject Param(int id, string type, object customData = null, object userdata = null)
        {
            JObject p = new JObject
            {
                ["UId"] = id.ToString(),
                ["type"] = type,
                ["name"] = "Casa.P" + id,
                ["usertitle"] = "P" + id,
                ["customData"] = customData == null ? "" : JObject.FromObject(customData).ToString(Newtonsoft.Json.Formatting.None),
                ["tags"] = "",
                ["icons"] = new JArray()
            };
            if (userdata != null) p["ghost/userdata"] = JObject.FromObject(userdata).ToString(Newtonsoft.Json.Formatting.None);
            return p;
        }

        private static string Project(params JObject[] components)
        {
            JObject p = JObject.Parse(EveStandIn.DefaultProjectJson);
            p["Components"] = new JArray(components);
            return p.ToString();
        }

        /// <summary>
        /// EVE Base on the stand-in, then the plug-ins as Main sets them up; EVE Base then reports
        /// the components ready to them. before runs once the plug-ins' components exist.
        /// </summary>
        private static EveStandIn StartProgram(string project, PlugIn plugin, Action<EveStandIn> before = null)
        {
            EVESuperBase.searchList.Clear();
            EveStandIn eve = EveStandIn.Start(project);
            eve.StartEveBase();
            Assert.True(eve.WaitReady(), "EVE Base not ready");
            plugin.Init();
            ComponentList list;
            plugin.Setup(out list);
            List<Component> added = list.toList().ToList();
            foreach (Component c in added)
                PlugIn.globalComponentList.Add(c);
            if (before != null) before(eve);
            foreach (Component c in added)
                c.initAfterConfigLoad(PlugIn.globalComponentList);
            eve.EveBase.OnComponentsDataReady();
            return eve;
        }

        private static T Base<T>(string originalUID) where T : EVESuperBase
        {
            T b = (T)PlugIn.globalComponentList.searchOriginalUID(originalUID);
            Assert.True(EveStandIn.WaitFor(() => b.initCompleted, 20000), originalUID + " did not complete");
            return b;
        }

        private static void ClearWrites(EveStandIn eve)
        {
            lock (eve.Server.Writes) eve.Server.Writes.Clear();
        }

        /// <summary>Settings page: pluginconfig saves and sets the on/off switch, the switch saves the status.</summary>
        private static void SettingsPage(EVESuperBase b, string onOffUid, string description)
        {
            Component onOff = PlugIn.globalComponentList.searchUID(onOffUid);
            b.updateInfo("{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"" + description + "\",\"pluginStatus\":\"enabled\"}");
            Assert.Equal("true", onOff.value.ToString().ToLower());
            Assert.Equal("enabled", (string)JObject.Parse(b.getInfo())["pluginStatus"]);
            onOff.updateValue("false");
            b.updateComponentFromLogic(onOff);
            Assert.Equal("disabled", (string)JObject.Parse(b.getInfo())["pluginStatus"]);
        }

        private static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);
        }

        [Fact]
        public void Logic_gate_ANDs_its_inputs_onto_the_output_and_its_settings_page_works()
        {
            string project = Project(
                Param(100, "switch"),
                Param(101, "switch"),
                Param(102, "switch"),
                Param(103, "text", new
                {
                    plugin = "logic", Operation = "AND", Input1 = "100", Input2 = "101", Input3 = "None", Input4 = "None",
                    Output1 = "102", Output2 = "None", Output3 = "None", Output4 = "None", inputcounter = "",
                    Edge1 = "Up/Down", Edge2 = "Up/Down", Edge3 = "Up/Down", Edge4 = "Up/Down",
                    input1Invert = "false", input2Invert = "false", input3Invert = "false", input4Invert = "false",
                    output1Invert = "false", output2Invert = "false", output3Invert = "false", output4Invert = "false", moreinputs = ""
                }));
            using (EveStandIn eve = StartProgram(project, new Logic_Plugin.Logic_Plugin()))
            {
                Logic_Plugin.Logic_Base b = Base<Logic_Plugin.Logic_Base>("Logic_Base");
                eve.Set(100, "true");
                Assert.NotNull(eve.WaitWrite(102, v => v == "0"));
                eve.Set(101, "true");
                Assert.NotNull(eve.WaitWrite(102, v => v == "1"));
                ClearWrites(eve);
                eve.Set(100, "false");
                Assert.NotNull(eve.WaitWrite(102, v => v == "0"));

                SettingsPage(b, "LogicOnOff", "Logic_Plugin");
            }
        }

        [Fact]
        public void Logic_AVERAGE_gives_average_sum_and_count_of_the_extra_inputs()
        {
            string project = Project(
                Param(104, "text"),
                Param(105, "text"),
                Param(106, "text"),
                Param(107, "text"),
                Param(108, "text"),
                Param(109, "text"),
                Param(103, "text", new
                {
                    plugin = "logic", Operation = "AVERAGE", Input1 = "None", Input2 = "None", Input3 = "None", Input4 = "None",
                    Output1 = "107", Output2 = "108", Output3 = "109", Output4 = "None", inputcounter = "",
                    input1Invert = "false", input2Invert = "false", input3Invert = "false", input4Invert = "false",
                    output1Invert = "false", output2Invert = "false", output3Invert = "false", output4Invert = "false",
                    moreinputs = "[{\"UId\":\"104\"},{\"UId\":\"105\"},{\"UId\":\"106\"}]"
                }));
            using (EveStandIn eve = StartProgram(project, new Logic_Plugin.Logic_Plugin(), e => { e.Set(104, "2"); e.Set(105, "4"); }))
            {
                Base<Logic_Plugin.Logic_Base>("Logic_Base");
                eve.Set(106, "9");
                Assert.NotNull(eve.WaitWrite(107, v => v == "5"));
                Assert.NotNull(eve.WaitWrite(108, v => v == "15"));
                Assert.NotNull(eve.WaitWrite(109, v => v == "3"));
            }
        }

        [Fact]
        public void PID_drives_the_destination_from_setpoint_and_feedback_and_its_settings_page_works()
        {
            string project = Project(
                Param(110, "text"),
                Param(111, "text"),
                Param(112, "text"),
                Param(113, "text", new { plugin = "pid", setpoint = "110", feedback = "111", destination = "112", proportional = "1", integral = "0", derivative = "0" }));
            using (EveStandIn eve = StartProgram(project, new PID_Plugin.PID_Plugin(), e => { e.Set(110, "80"); e.Set(111, "30"); }))
            {
                PID_Plugin.PID_Base b = Base<PID_Plugin.PID_Base>("PID_Base");
                // P = 1 on the 0..100 range: error (80 - 30) / 100 gives 50.
                Assert.NotNull(eve.WaitWrite(112, v => v == "50"));
                eve.Set(111, "80");
                Assert.NotNull(eve.WaitWrite(112, v => v == "0"));

                SettingsPage(b, "PIDOnOff", "PID_Plugin");
            }
        }

        [Fact]
        public void PID_slider_output_goes_back_to_its_start_value()
        {
            string project = Project(
                Param(110, "text"),
                Param(111, "text"),
                Param(112, "slider", new { min = "0", max = "100" }),
                Param(113, "text", new { plugin = "pid", setpoint = "110", feedback = "111", destination = "112", proportional = "1", integral = "0", derivative = "0" }));
            using (EveStandIn eve = StartProgram(project, new PID_Plugin.PID_Plugin(), e => { e.Set(110, "80"); e.Set(111, "30"); }))
            {
                PID_Plugin.PID_Base b = Base<PID_Plugin.PID_Base>("PID_Base");
                Assert.NotNull(eve.WaitWrite(112, v => v == "0.5"));
                // the echo of 0.5 tells the slider it moved: the start value 0 is written again
                Assert.True(EveStandIn.WaitFor(() => b.searchByParameterId(112).getValueAsDouble() == 50));
                eve.Set(111, "80");
                Assert.NotNull(eve.WaitWrite(112, v => v == "0"));
            }
        }

        [Fact]
        public void Partial_counts_from_the_last_reset_and_keeps_the_offset_over_a_restart()
        {
            string db = Path.Combine(EntryDir, "plugins", "Partial", "config", "info.sqlite");
            SQLite.SQLiteAsyncConnection.ResetPool();
            if (File.Exists(db)) File.Delete(db);
            string project = Project(
                Param(120, "text"),
                Param(121, "switch"),
                Param(122, "text"),
                Param(123, "text"),
                Param(124, "text", new { plugin = "partial", total = "120", reset = "121", reset_date = "122", partial = "123" }));
            using (EveStandIn eve = StartProgram(project, new Partial_Plugin.Partial_Plugin()))
            {
                Base<Partial_Plugin.Partial_Base>("Partial_Base");
                eve.Set(120, "1000");
                Assert.NotNull(eve.WaitWrite(123, v => v == "1000"));
                eve.Set(121, "true");
                Assert.NotNull(eve.WaitWrite(123, v => v == "0"));
                Assert.NotNull(eve.WaitWrite(122, v => v != ""));
                eve.Set(120, "1250.5");
                Assert.NotNull(eve.WaitWrite(123, v => v == "250.5"));
                Assert.True(EveStandIn.WaitFor(() => new FileInfo(db).Length > 0 && ((Partial_Plugin.Partial_Base)PlugIn.globalComponentList.searchOriginalUID("Partial_Base")).insertQueue.IsEmpty));
                System.Threading.Thread.Sleep(300);
            }
            // the reset row is read back on the next start
            using (EveStandIn eve = StartProgram(project, new Partial_Plugin.Partial_Plugin()))
            {
                Base<Partial_Plugin.Partial_Base>("Partial_Base");
                eve.Set(120, "1100");
                Assert.NotNull(eve.WaitWrite(123, v => v == "100"));
            }
        }

        [Fact]
        public void PowerControl_sheds_a_load_over_max_load_and_brings_it_back_and_its_settings_page_works()
        {
            string project = Project(
                Param(130, "text"),
                Param(131, "text"),
                Param(132, "text", new { componentEnabled = "true", switchEnable = "None", virtualswitch = "133", countdown = "134", realswitch = "135", cycle_on_time = "0", cycle_off_time = "30", power_consumption = "300" }),
                Param(133, "switch"),
                Param(134, "text"),
                Param(135, "switch"),
                Param(136, "text", new
                {
                    plugin = "powercontrol", componentEnabled = "true", switchEnable = "None", consumption = "130", maxLoad = "1000",
                    loads = "[{\"UId\":\"132\"}]", maxtimeloadoff = "None", maxtimeloadoffagain = "None", totalconsumption = "131", nextchange = "None"
                }));
            using (EveStandIn eve = StartProgram(project, new PowerControl_Plugin.PowerControl_Plugin(), e => e.Set(130, "200")))
            {
                PowerControl_Plugin.PowerControl_Base b = Base<PowerControl_Plugin.PowerControl_Base>("PowerControl_Base");
                eve.Set(133, "true");
                Assert.NotNull(eve.WaitWrite(135, v => v == "1"));
                eve.Set(130, "1200");
                Assert.NotNull(eve.WaitWrite(135, v => v == "0"));
                Assert.NotNull(eve.WaitWrite(134, v => v != "" && int.Parse(v) <= 30));
                eve.Set(130, "500");
                Assert.NotNull(eve.WaitWrite(135, v => v == "1"));
                Assert.NotNull(eve.WaitWrite(131, v => v == "300"));

                // its own config folder, not the Log plug-in's
                Assert.Equal(Path.Combine(EntryDir, "plugins", "PowerControl", "config"), b.configFileFolder);
                SettingsPage(b, "PowerControlOnOff", "PowerControl_Plugin");
            }
        }

        [Fact]
        public void PowerControl_load_without_a_countdown_comes_back_after_its_switch_was_turned_off()
        {
            string project = Project(
                Param(150, "text"),
                Param(151, "text", new { componentEnabled = "true", switchEnable = "None", virtualswitch = "152", countdown = "None", realswitch = "153", cycle_on_time = "0", cycle_off_time = "1", power_consumption = "300" }),
                Param(152, "switch"),
                Param(153, "switch"),
                Param(154, "text", new
                {
                    plugin = "powercontrol", componentEnabled = "true", switchEnable = "None", consumption = "150", maxLoad = "1000",
                    loads = "[{\"UId\":\"151\"}]", maxtimeloadoff = "None", maxtimeloadoffagain = "None", totalconsumption = "None", nextchange = "None"
                }));
            using (EveStandIn eve = StartProgram(project, new PowerControl_Plugin.PowerControl_Plugin(), e => e.Set(150, "200")))
            {
                Base<PowerControl_Plugin.PowerControl_Base>("PowerControl_Base");
                eve.Set(152, "true");
                Assert.NotNull(eve.WaitWrite(153, v => v == "1"));
                eve.Set(152, "false");
                Assert.NotNull(eve.WaitWrite(153, v => v == "0"));
                // the server's echo of each write reaches the program before the next change
                System.Threading.Thread.Sleep(300);
                ClearWrites(eve);
                eve.Set(152, "true");
                Assert.NotNull(eve.WaitWrite(153, v => v == "1"));
                System.Threading.Thread.Sleep(300);
                // shed, then back on when its off time (1 s) ends
                eve.Set(150, "1200");
                Assert.NotNull(eve.WaitWrite(153, v => v == "0"));
                ClearWrites(eve);
                Assert.NotNull(eve.WaitWrite(153, v => v == "1", 5000));
            }
        }

        [Fact]
        public void ShutterControl_one_button_alternates_up_stop_down_and_the_buttons_move_after_their_delay()
        {
            string project = Project(
                Param(140, "shutter", null, new { plugin = "ShutterControl", mode = "singlePulseButton", pulseComponent = "141", blindComponent = "140" }),
                Param(141, "switch"),
                Param(142, "switch"),
                Param(143, "switch"),
                Param(144, "shutter"),
                Param(145, "text", null, new { plugin = "ShutterButton", upButton = "142", downButton = "143", shutterComponent = "144", moveDelay = "300" }));
            using (EveStandIn eve = StartProgram(project, new ShutterControl_Plugin.ShutterControl_Plugin()))
            {
                ShutterControl_Plugin.ShutterControl_Base b = Base<ShutterControl_Plugin.ShutterControl_Base>("ShutterControl_Base");
                Assert.Equal(2, b.widgets.Count);

                // one button: up (3), stop (2), down (1)
                foreach (string expected in new[] { "3", "2", "1" })
                {
                    eve.Set(141, "true");
                    Assert.NotNull(eve.WaitWrite(140, v => v == expected));
                    eve.Set(141, "false");
                    ClearWrites(eve);
                }

                // up/down buttons: stop at once, down after moveDelay
                DateTime pressed = DateTime.Now;
                eve.Set(143, "true");
                Assert.NotNull(eve.WaitWrite(144, v => v == "1"));
                Assert.True(DateTime.Now - pressed >= TimeSpan.FromMilliseconds(250), "moved before moveDelay");
            }
        }

        [Fact]
        public void Signal_passes_the_inverted_input_to_the_output_after_its_delay_and_its_settings_page_works()
        {
            string project = Project(
                Param(150, "switch"),
                Param(151, "switch"),
                Param(152, "text", new
                {
                    plugin = "Signal", Operation = "Invert signal", Edge = "Up/Down", Input = "150", Output = "151",
                    inputValidTimeOn = "", inputValidTimeOff = "", outputOnDelay = "1", outputOffDelay = "", outputOnTimer = "", outputOffTimer = ""
                }));
            using (EveStandIn eve = StartProgram(project, new Signal_Plugin.Signal_Plugin()))
            {
                Signal_Plugin.Signal_Base b = Base<Signal_Plugin.Signal_Base>("Signal_Base");
                eve.Set(150, "true");
                Assert.True(EveStandIn.WaitFor(() => eve.Parameter(150).getValueAsBoolean()));
                DateTime off = DateTime.Now;
                eve.Set(150, "false");
                Assert.NotNull(eve.WaitWrite(151, v => v == "1"));
                Assert.True(DateTime.Now - off >= TimeSpan.FromMilliseconds(900), "output went on before outputOnDelay");
                eve.Set(150, "true");
                Assert.NotNull(eve.WaitWrite(151, v => v == "0"));

                SettingsPage(b, "SignalOnOff", "Signal_Plugin");
            }
        }

        [Fact]
        public void Signal_drops_an_input_pulse_shorter_than_its_valid_time()
        {
            string project = Project(
                Param(153, "switch"),
                Param(154, "switch"),
                Param(155, "text", new
                {
                    plugin = "Signal", Operation = "Passthrough", Edge = "Up/Down", Input = "153", Output = "154",
                    inputValidTimeOn = "1", inputValidTimeOff = "", outputOnDelay = "", outputOffDelay = "", outputOnTimer = "", outputOffTimer = ""
                }));
            using (EveStandIn eve = StartProgram(project, new Signal_Plugin.Signal_Plugin()))
            {
                Base<Signal_Plugin.Signal_Base>("Signal_Base");
                eve.Set(153, "true");
                System.Threading.Thread.Sleep(300);
                eve.Set(153, "false");
                Assert.Null(eve.WaitWrite(154, v => v == "1", 1500));
                // held past the valid time it passes
                eve.Set(153, "true");
                Assert.NotNull(eve.WaitWrite(154, v => v == "1"));
            }
        }

        [Fact]
        public void Signal_with_the_BothEdges_edge_passes_the_input_to_the_output()
        {
            string project = Project(
                Param(156, "switch"),
                Param(157, "switch"),
                Param(158, "text", new
                {
                    plugin = "Signal", Operation = "Passthrough", Edge = "BothEdges", Input = "156", Output = "157",
                    inputValidTimeOn = "", inputValidTimeOff = "", outputOnDelay = "", outputOffDelay = "", outputOnTimer = "", outputOffTimer = ""
                }));
            using (EveStandIn eve = StartProgram(project, new Signal_Plugin.Signal_Plugin()))
            {
                Base<Signal_Plugin.Signal_Base>("Signal_Base");
                eve.Set(156, "true");
                Assert.NotNull(eve.WaitWrite(157, v => v == "1"));
                eve.Set(156, "false");
                Assert.NotNull(eve.WaitWrite(157, v => v == "0"));
            }
        }

        [Fact]
        public void SurplusControl_switches_the_load_on_surplus_and_off_on_deficit_without_keepon_and_its_settings_page_works()
        {
            string project = Project(
                Param(160, "switch"),
                Param(161, "text"),
                Param(162, "text", new
                {
                    plugin = "surpluscontrol", componentEnabled = "true", componentToControl = "160", powerMeter = "161", activator = "None", manual = "None",
                    offLevel = "100", onLevel = "500", keepon = "0", offLevelComponent = "None", onLevelComponent = "None"
                }));
            using (EveStandIn eve = StartProgram(project, new SurplusControl_Plugin.SurplusControl_Plugin()))
            {
                SurplusControl_Plugin.SurplusControl_Base b = Base<SurplusControl_Plugin.SurplusControl_Base>("SurplusControl_Base");
                Assert.NotNull(eve.WaitWrite(160, v => v == "1"));
                eve.Set(161, "50");
                Assert.NotNull(eve.WaitWrite(160, v => v == "0"));
                // the server's echo of that switch-off reaches the program before the next reading
                System.Threading.Thread.Sleep(300);
                ClearWrites(eve);
                eve.Set(161, "600");
                Assert.NotNull(eve.WaitWrite(160, v => v == "1"));
                // keepon 0: no hold, the next deficit switches it off again
                eve.Set(161, "50");
                Assert.NotNull(eve.WaitWrite(160, v => v == "0"));

                SettingsPage(b, "SurplusControlOnOff", "SurplusControl_Plugin");
            }
        }

        [Fact]
        public void SurplusControl_manual_switch_without_an_activator_reaches_every_widget_of_that_switch()
        {
            string project = Project(
                Param(163, "switch"),   // manual, shared by both widgets
                Param(164, "switch"),
                Param(165, "switch"),
                Param(166, "text", new { plugin = "surpluscontrol", componentEnabled = "true", componentToControl = "164", powerMeter = "None", activator = "None", manual = "163", offLevel = "-1", onLevel = "-1", keepon = "0", offLevelComponent = "None", onLevelComponent = "None" }),
                Param(167, "text", new { plugin = "surpluscontrol", componentEnabled = "true", componentToControl = "165", powerMeter = "None", activator = "None", manual = "163", offLevel = "-1", onLevel = "-1", keepon = "0", offLevelComponent = "None", onLevelComponent = "None" }));
            using (EveStandIn eve = StartProgram(project, new SurplusControl_Plugin.SurplusControl_Plugin()))
            {
                Base<SurplusControl_Plugin.SurplusControl_Base>("SurplusControl_Base");
                Assert.NotNull(eve.WaitWrite(165, v => v == "1"));
                eve.Set(163, "false");
                Assert.NotNull(eve.WaitWrite(164, v => v == "0"));
                Assert.NotNull(eve.WaitWrite(165, v => v == "0"));
            }
        }

        [Fact]
        public void TimedSwitch_turns_the_component_off_after_its_minutes()
        {
            string project = Project(
                Param(170, "switch"),
                Param(171, "text", new { plugin = "timedswitch", minutes = "1", component = "170", timecomponent = "None" }));
            using (EveStandIn eve = StartProgram(project, new TimedSwitch_Plugin.TimedSwitch_Plugin()))
            {
                TimedSwitch_Plugin.TimedSwitch_Base b = Base<TimedSwitch_Plugin.TimedSwitch_Base>("TimedSwitch_Base");
                object widget = ((Dictionary<string, object>)Field(b, "objectsDictionary"))["171"];
                System.Timers.Timer stopTimer = (System.Timers.Timer)Field(widget, "stopTimer");
                eve.Set(170, "true");
                Assert.True(EveStandIn.WaitFor(() => stopTimer.Enabled));
                Assert.Equal(60000, stopTimer.Interval);
                // one minute shortened for the test
                stopTimer.Interval = 200;
                Assert.NotNull(eve.WaitWrite(170, v => v == "0"));
            }
        }

        [Fact]
        public void Toggle_button_flips_the_switch()
        {
            string project = Project(
                Param(180, "switch"),
                Param(181, "switch"),
                Param(182, "text", null, new { plugin = "Toggle", @switch = "180", togglebutton = "181" }));
            using (EveStandIn eve = StartProgram(project, new Toggle_Plugin.Toggle_Plugin()))
            {
                Base<Toggle_Plugin.Toggle_Base>("Toggle_Base");
                eve.Set(181, "true");
                Assert.NotNull(eve.WaitWrite(180, v => v == "1"));
                eve.Set(181, "false");
                ClearWrites(eve);
                eve.Set(181, "true");
                Assert.NotNull(eve.WaitWrite(180, v => v == "0"));
            }
        }

        [Fact]
        public void TodayDate_writes_the_date_and_time_and_reports_init_complete_once()
        {
            JObject date = Param(190, "text");
            date["customData"] = "{\"tags\":\"Today Date\"}";
            JObject time = Param(191, "text");
            time["customData"] = "{\"tags\":\"Today time\"}";
            int completed = 0;
            using (EveStandIn eve = StartProgram(Project(date, time), new TodayDate_Plugin.TodayDate_Plugin(),
                e => ((EVESuperBase)PlugIn.globalComponentList.searchOriginalUID("TodayDate_Base")).InitComplete += delegate { completed++; }))
            {
                Base<TodayDate_Plugin.TodayDate_Base>("TodayDate_Base");
                Assert.NotNull(eve.WaitWrite(190, v => v == DateTime.Now.ToString("dd/MM/yyyy")));
                Assert.NotNull(eve.WaitWrite(191, v => System.Text.RegularExpressions.Regex.IsMatch(v, "^\\d\\d:\\d\\d:\\d\\d$")));
                Assert.Equal(1, completed);
            }
        }
    }
}
