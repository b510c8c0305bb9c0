using System;
using System.Collections.Generic;
using System.Globalization;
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
    /// Built-in logic plug-ins A-L: each is set up as Main does (Init, Setup, initAfterConfigLoad)
    /// against EVE Base on the EVE stand-in, whose project carries the plug-in's settings in the
    /// parameters' customData (or userdata, or tags).
    /// </summary>
    [Collection("EVE")]
    public class LogicALTests
    {
        private static string EntryDir
        {
            get { return PlugIn.exeFolder(); }
        }

        private static JObject Param(int id, string type, object customData = null, string userdata = null)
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
            if (userdata != null) p["ghost/userdata"] = userdata;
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
        /// the components ready to them. Databases of the plug-ins named in freshDb start empty.
        /// </summary>
        private static EveStandIn StartProgram(string project, PlugIn[] plugins, params string[] freshDb)
        {
            return StartProgram(project, null, plugins, freshDb);
        }

        /// <summary>The same, with values set on the server before EVE Base reads them.</summary>
        private static EveStandIn StartProgram(string project, Action<EveStandIn> before, PlugIn[] plugins, params string[] freshDb)
        {
            if (freshDb.Length > 0) SQLite.SQLiteAsyncConnection.ResetPool();
            foreach (string name in freshDb)
            {
                string db = Path.Combine(EntryDir, "plugins", name, "config", "plugindb.sqlite");
                if (File.Exists(db)) File.Delete(db);
            }
            EVESuperBase.searchList.Clear();

            EveStandIn eve = EveStandIn.Start(project);
            try
            {
                if (before != null) before(eve);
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
            catch
            {
                eve.Dispose();
                throw;
            }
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

        [Fact]
        public void BathRoom_fan_follows_the_light_with_its_delays_and_its_settings_page_works()
        {
            string project = Project(
                Param(70, "switch"),
                Param(71, "switch"),
                Param(72, "text", new { plugin = "bathroom", input = "70", output = "71", sensor = "None", delayBeforeStart = "1", fanTime = "1" }));
            using (EveStandIn eve = StartProgram(project, new PlugIn[] { new BathRoom_Plugin.BathRoom_Plugin() }))
            {
                BathRoom_Plugin.BathRoom_Base b = Base<BathRoom_Plugin.BathRoom_Base>("BathRoom_Base");
                Assert.NotNull(eve.WaitWrite(71, v => v == "0"));
                ClearWrites(eve);

                DateTime on = DateTime.Now;
                eve.Set(70, "true");
                Assert.NotNull(eve.WaitWrite(71, v => v == "1"));
                Assert.True(DateTime.Now - on >= TimeSpan.FromMilliseconds(900), "fan started before delayBeforeStart");
                eve.Set(70, "false");
                Assert.NotNull(eve.WaitWrite(71, v => v == "0"));

                // settings page: pluginconfig saves and switches BathRoomOnOff, the switch saves the status
                Component onOff = PlugIn.globalComponentList.searchUID("BathRoomOnOff");
                b.updateInfo("{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"BathRoom_Plugin\",\"pluginStatus\":\"enabled\"}");
                Assert.Equal("true", onOff.value.ToString().ToLower());
                Assert.Equal("enabled", (string)JObject.Parse(b.getInfo())["pluginStatus"]);
                onOff.updateValue("false");
                b.updateComponentFromLogic(onOff);
                Assert.Equal("disabled", (string)JObject.Parse(b.getInfo())["pluginStatus"]);
            }
        }
        private static JObject Tagged(int id, string type, string tags, object customData = null)
        {
            JObject p = Param(id, type, customData);
            JObject cd = p["customData"].ToString() == "" ? new JObject() : JObject.Parse(p["customData"].ToString());
            cd["tags"] = tags;
            p["customData"] = cd.ToString(Newtonsoft.Json.Formatting.None);
            return p;
        }

        private static JObject Combo(int id)
        {
            JObject p = Param(id, "combo");
            p["values"] = new JArray(new JObject { ["value"] = "0", ["description"] = "Nessuno" }, new JObject { ["value"] = "1", ["description"] = "Gruppo 1" });
            return p;
        }

        /// <summary>An AreaLightController parameter: every setting unlinked but those given.</summary>
        private static JObject Area(int id, object settings)
        {
            JObject cd = JObject.FromObject(new
            {
                plugin = "AreaLightController", componentEnabled = "None", annuale = "None", elenco_componenti = "[]",
                lamps1 = "", lamps2 = "", night_lamps = "", level1 = "None", level2 = "None", level_night = "None",
                durataManuale = "0", delaySpegnimentoSensori = "1", pulsanteAND = "None", gruppo = "None", bloccoSensori = "None",
                L1 = "None", L2 = "None", LNotte1 = "None", LNotte2 = "None", TimerLuci = "None", stato_crepuscolare = "None",
                stato_funzionamento = "None", crepuscolare = "None", attivazione_crepuscolare = "None", consumoL1 = "None",
                consumoL2 = "None", consumoLnotte = "None", permanenza_chiusura_lucernari = "1", torrini_tempo_riarmo = "1",
                riarmo_automatico = "", torrini_temperatura = "", setpoint_torrini = "None"
            });
            cd.Merge(JObject.FromObject(settings));
            return Param(id, "text", cd);
        }

        [Fact]
        public void AreaLightController_lights_by_daylight_band_on_presence_and_manual_mode_returns_to_automatic()
        {
            string project = Project(
                Param(10, "text"),      // lux
                Param(11, "switch"),    // L1
                Param(12, "switch"),    // L2
                Param(13, "switch"),    // automatico
                Tagged(14, "switch", "Movement Sensor"),
                Param(16, "tuner"),     // level1
                Param(17, "tuner"),     // level2
                Param(18, "switch"),    // LNotte1
                Param(19, "switch"),    // LNotte2
                Area(15, new
                {
                    elenco_componenti = "[{\"UId\":\"14\"}]", level1 = "16", level2 = "17", durataManuale = "1",
                    L1 = "11", L2 = "12", LNotte1 = "18", LNotte2 = "19", stato_funzionamento = "13", crepuscolare = "10"
                }));
            // the tuners carry their levels before the program starts
            Action<EveStandIn> levels = e => { e.Set(16, "500"); e.Set(17, "200"); e.Set(10, "300"); };
            using (EveStandIn eve = StartProgram(project, levels, new PlugIn[] { new AreaLightController_Plugin.AreaLightController_Plugin() }, "AreaLightController"))
            {
                Base<AreaLightController_Plugin.AreaLightController_Base>("AreaLightController_Base");
                Assert.NotNull(eve.WaitWrite(13, v => v == "1"));
                ClearWrites(eve);

                // 300 lux lies between level2 and level1: on presence only L1 stays on
                eve.Set(14, "true");
                Assert.True(EveStandIn.WaitFor(() => eve.Server.GetValue(11) == "1" && eve.Server.GetValue(12) == "0" && eve.Server.GetValue(18) == "0"),
                    "L1 " + eve.Server.GetValue(11) + " L2 " + eve.Server.GetValue(12) + " LNotte1 " + eve.Server.GetValue(18));

                // the automatic switch turned off by hand: manual mode ends after durataManuale
                ClearWrites(eve);
                DateTime manual = DateTime.Now;
                eve.Set(13, "false");
                Assert.NotNull(eve.WaitWrite(13, v => v == "1", 5000));
                Assert.True(DateTime.Now - manual >= TimeSpan.FromMilliseconds(900));

                // a light switched at the wall puts the area in manual mode too
                ClearWrites(eve);
                eve.Set(12, "true", true);
                Assert.NotNull(eve.WaitWrite(13, v => v == "0", 5000));
                Assert.NotNull(eve.WaitWrite(13, v => v == "1", 5000));
            }
        }

        [Fact]
        public void AreaLightController_presence_in_the_level2_band_lights_L1_and_L2_at_once_and_leaves_the_night_light_off()
        {
            string project = Project(
                Param(30, "text"),      // lux
                Param(31, "switch"),    // L1
                Param(32, "switch"),    // L2
                Param(33, "switch"),    // LNotte1
                Tagged(34, "switch", "Movement Sensor"),
                Param(35, "tuner"),     // level1
                Param(36, "tuner"),     // level2
                Area(37, new { elenco_componenti = "[{\"UId\":\"34\"}]", level1 = "35", level2 = "36", L1 = "31", L2 = "32", LNotte1 = "33", crepuscolare = "30" }));
            Action<EveStandIn> levels = e => { e.Set(35, "500"); e.Set(36, "200"); e.Set(30, "100"); };
            using (EveStandIn eve = StartProgram(project, levels, new PlugIn[] { new AreaLightController_Plugin.AreaLightController_Plugin() }, "AreaLightController"))
            {
                Base<AreaLightController_Plugin.AreaLightController_Base>("AreaLightController_Base");
                ClearWrites(eve);
                eve.Set(34, "true");
                Assert.True(EveStandIn.WaitFor(() => eve.Server.GetValue(31) == "1" && eve.Server.GetValue(32) == "1" && eve.Server.GetValue(33) == "0", 1500),
                    "L1 " + eve.Server.GetValue(31) + " L2 " + eve.Server.GetValue(32) + " LNotte1 " + eve.Server.GetValue(33));
            }
        }

        [Fact]
        public void AreaLightController_lights_L1_alone_in_the_level2_band_and_the_return_to_automatic_leaves_it_on()
        {
            string project = Project(
                Param(40, "switch"),    // L1
                Param(41, "switch"),    // automatico
                Param(42, "switch"),    // TimerLuci
                Area(43, new { L1 = "40", stato_funzionamento = "41", TimerLuci = "42", durataManuale = "1" }));
            using (EveStandIn eve = StartProgram(project, new PlugIn[] { new AreaLightController_Plugin.AreaLightController_Plugin() }, "AreaLightController"))
            {
                Base<AreaLightController_Plugin.AreaLightController_Base>("AreaLightController_Base");
                Assert.NotNull(eve.WaitWrite(41, v => v == "1"));
                // no lux reading, no levels: the level-2 band, and no L2
                eve.Set(42, "true");
                Assert.NotNull(eve.WaitWrite(40, v => v == "1"));
                ClearWrites(eve);
                eve.Set(41, "false");
                Assert.NotNull(eve.WaitWrite(41, v => v == "1", 5000));
                Assert.Null(eve.WaitWrite(40, v => v == "0", 1000));
            }
        }

        [Fact]
        public void AreaLightController_presence_in_daylight_leaves_an_area_without_L2_and_night_lights_dark()
        {
            string project = Project(
                Param(44, "text"),      // lux
                Param(45, "switch"),    // L1
                Tagged(46, "switch", "Movement Sensor"),
                Param(47, "tuner"),     // level1
                Area(48, new { elenco_componenti = "[{\"UId\":\"46\"}]", level1 = "47", L1 = "45", crepuscolare = "44" }));
            Action<EveStandIn> levels = e => { e.Set(47, "500"); e.Set(44, "1000"); };
            using (EveStandIn eve = StartProgram(project, levels, new PlugIn[] { new AreaLightController_Plugin.AreaLightController_Plugin() }, "AreaLightController"))
            {
                Base<AreaLightController_Plugin.AreaLightController_Base>("AreaLightController_Base");
                ClearWrites(eve);
                eve.Set(46, "true");
                Assert.Null(eve.WaitWrite(45, v => v == "1", 2000));
            }
        }

        [Fact]
        public void AreaLightController_reopens_the_skylights_by_its_week_calendar_after_the_rain()
        {
            string week = new string('1', 168);
            string project = Project(
                Tagged(20, "switch", "Rain Sensor"),
                Tagged(21, "switch", "Skylight"),
                Param(22, "text", new { plugin = "WeekCalendar", change = "None", weekData = week }),
                Area(23, new { elenco_componenti = "[{\"UId\":\"20\"},{\"UId\":\"21\"}]", settimanale_lucernari = "22", permanenza_chiusura_lucernari = "1" }));
            using (EveStandIn eve = StartProgram(project, new PlugIn[] { new AreaLightController_Plugin.AreaLightController_Plugin() }, "AreaLightController"))
            {
                Base<AreaLightController_Plugin.AreaLightController_Base>("AreaLightController_Base");
                eve.Set(20, "true");
                Assert.True(EveStandIn.WaitFor(() => eve.Parameter(20).getValueAsBoolean()));
                eve.Set(20, "false");
                // the closing time over, the week calendar says open
                Assert.NotNull(eve.WaitWrite(21, v => v == "1", 5000));
            }
        }

        [Fact]
        public void AreaLightController_a_fan_change_does_not_keep_the_skylights_shut_after_the_rain()
        {
            string week = new string('1', 168);
            string project = Project(
                Tagged(24, "switch", "Rain Sensor"),
                Tagged(25, "switch", "Skylight"),
                Tagged(26, "switch", "Exhaust Fans"),
                Param(27, "text", new { plugin = "WeekCalendar", change = "None", weekData = week }),
                Area(28, new
                {
                    elenco_componenti = "[{\"UId\":\"24\"},{\"UId\":\"25\"},{\"UId\":\"26\"}]", settimanale_lucernari = "27", settimanale_torrini = "27",
                    permanenza_chiusura_lucernari = "3", torrini_tempo_riarmo = "1"
                }));
            using (EveStandIn eve = StartProgram(project, new PlugIn[] { new AreaLightController_Plugin.AreaLightController_Plugin() }, "AreaLightController"))
            {
                Base<AreaLightController_Plugin.AreaLightController_Base>("AreaLightController_Base");
                eve.Set(24, "true");
                Assert.True(EveStandIn.WaitFor(() => eve.Parameter(24).getValueAsBoolean()));
                eve.Set(24, "false");
                // the fans' countdown ends within the skylights' closing time
                eve.Set(26, "true");
                Assert.NotNull(eve.WaitWrite(25, v => v == "1", 6000));
            }
        }

        [Fact]
        public void GroupZenbeto_group_timer_switches_the_areas_of_its_group()
        {
            string project = Project(
                Param(30, "text", new
                {
                    plugin = "groupZenbeto", combogruppo1 = "31", combogruppo2 = "31", combogruppo3 = "31", combogruppo4 = "31", combogruppo5 = "31", combogruppo6 = "31", combogruppo7 = "31",
                    timergruppo1 = "32", timergruppo2 = "33", timergruppo3 = "33", timergruppo4 = "33", timergruppo5 = "33", timergruppo6 = "33", timergruppo7 = "33"
                }),
                Combo(31),
                Param(32, "switch"),
                Param(33, "switch"),
                Combo(34),     // the area's group
                Param(35, "text"),      // lux
                Param(36, "switch"),    // L1
                Param(38, "switch"),    // L2
                Area(37, new { gruppo = "34", L1 = "36", L2 = "38", crepuscolare = "35" }));
            Action<EveStandIn> values = e => { e.Set(34, "1"); e.Set(35, "100"); };
            // registered in Main's order: the areas first
            using (EveStandIn eve = StartProgram(project, values, new PlugIn[] { new AreaLightController_Plugin.AreaLightController_Plugin(), new groupZenbeto_Plugin.groupZenbeto_Plugin() }, "AreaLightController"))
            {
                Base<groupZenbeto_Plugin.groupZenbeto_Base>("groupZenbeto_Base");
                Base<AreaLightController_Plugin.AreaLightController_Base>("AreaLightController_Base");
                eve.Set(32, "true");
                Assert.NotNull(eve.WaitWrite(36, v => v == "1"));
                eve.Set(32, "false");
                Assert.NotNull(eve.WaitWrite(36, v => v == "0"));
            }
        }

        [Fact]
        public void GroupZenbeto_with_only_some_group_timers_set_up_switches_the_areas_of_those_groups()
        {
            string project = Project(
                Param(50, "text", new { plugin = "groupZenbeto", timergruppo2 = "51" }),
                Param(51, "switch"),
                Combo(52),     // the area's group
                Param(53, "switch"),    // L1
                Area(54, new { gruppo = "52", L1 = "53" }));
            Action<EveStandIn> values = e => e.Set(52, "2");
            using (EveStandIn eve = StartProgram(project, values, new PlugIn[] { new AreaLightController_Plugin.AreaLightController_Plugin(), new groupZenbeto_Plugin.groupZenbeto_Plugin() }, "AreaLightController"))
            {
                Assert.Single(Base<groupZenbeto_Plugin.groupZenbeto_Base>("groupZenbeto_Base").widgets);
                Base<AreaLightController_Plugin.AreaLightController_Base>("AreaLightController_Base");
                eve.Set(51, "true");
                Assert.NotNull(eve.WaitWrite(53, v => v == "1"));
            }
        }

        [Fact]
        public void LoadControl_sheds_and_restores_loads_against_the_power_meter_unless_disabled()
        {
            string project = Project(
                Param(120, "text", new { plugin = "PowerMeter", enableComponent = "true", activepower = "121", powermaxthreshold = "1000", customizablemaxthreshold = "None", thresholdovertaken = "None", activeenergy = "None" }),
                Param(121, "text"),     // instant power
                Param(122, "text", new { plugin = "load", onoff = "123", auto = "124" }),
                Param(123, "switch"),   // the load
                Param(124, "switch"),   // load under manual control
                Param(125, "text", new { plugin = "loadcontrol", enableComponent = "true", consumptionmeter = "120", maxpowerthreshold = "3000", customizablemaxthreshold = "None", shutoffdelay = "1", powerondelay = "1", disable = "126", loads = "[{\"UId\":\"122\"}]" }),
                Param(126, "switch"));  // control disabled
            Action<EveStandIn> on = e => e.Set(123, "true");
            // registered in Main's order
            using (EveStandIn eve = StartProgram(project, on, new PlugIn[] { new LoadControl_Plugin.LoadControl_Plugin(), new Load_Plugin.Load_Plugin(), new PowerMeter_Plugin.PowerMeter_Plugin() }))
            {
                Base<LoadControl_Plugin.LoadControl_Base>("LoadControl_Base");
                eve.Set(121, "3500");
                Assert.NotNull(eve.WaitWrite(123, v => v == "0"));
                eve.Set(121, "500");
                Assert.NotNull(eve.WaitWrite(123, v => v == "1"));

                // the "disable" switch on: over the threshold nothing is shed
                eve.Set(126, "true");
                Assert.True(EveStandIn.WaitFor(() => eve.Parameter(126).getValueAsBoolean()));
                ClearWrites(eve);
                eve.Set(121, "4000");
                Assert.Null(eve.WaitWrite(123, v => v == "0", 2500));
            }
        }

        [Fact]
        public void LoadControl_one_reading_over_the_threshold_sheds_every_load_one_delay_apart()
        {
            string project = Project(
                Param(130, "text", new { plugin = "PowerMeter", enableComponent = "true", activepower = "131", powermaxthreshold = "1000", customizablemaxthreshold = "None", thresholdovertaken = "None", activeenergy = "None" }),
                Param(131, "text"),     // instant power
                Param(132, "text", new { plugin = "load", onoff = "133", auto = "None" }),
                Param(133, "switch"),
                Param(134, "text", new { plugin = "load", onoff = "135", auto = "None" }),
                Param(135, "switch"),
                Param(136, "text", new { plugin = "loadcontrol", enableComponent = "true", consumptionmeter = "130", maxpowerthreshold = "3000", customizablemaxthreshold = "None", shutoffdelay = "1", powerondelay = "1", disable = "None", loads = "[{\"UId\":\"132\"},{\"UId\":\"134\"}]" }));
            Action<EveStandIn> on = e => { e.Set(133, "true"); e.Set(135, "true"); };
            using (EveStandIn eve = StartProgram(project, on, new PlugIn[] { new LoadControl_Plugin.LoadControl_Plugin(), new Load_Plugin.Load_Plugin(), new PowerMeter_Plugin.PowerMeter_Plugin() }))
            {
                Base<LoadControl_Plugin.LoadControl_Base>("LoadControl_Base");
                eve.Set(131, "3500");
                Assert.NotNull(eve.WaitWrite(133, v => v == "0"));
                Assert.NotNull(eve.WaitWrite(135, v => v == "0", 5000));
            }
        }

        [Fact]
        public void LoadControl_with_no_delay_sheds_the_load()
        {
            string project = Project(
                Param(140, "text", new { plugin = "PowerMeter", enableComponent = "true", activepower = "141", powermaxthreshold = "1000", customizablemaxthreshold = "None", thresholdovertaken = "None", activeenergy = "None" }),
                Param(141, "text"),     // instant power
                Param(142, "text", new { plugin = "load", onoff = "143", auto = "None" }),
                Param(143, "switch"),
                Param(144, "text", new { plugin = "loadcontrol", enableComponent = "true", consumptionmeter = "140", maxpowerthreshold = "3000", customizablemaxthreshold = "None", shutoffdelay = "0", powerondelay = "0", disable = "None", loads = "[{\"UId\":\"None\"},{\"UId\":\"142\"}]" }));   // an unlinked id before the load
            using (EveStandIn eve = StartProgram(project, e => e.Set(143, "true"), new PlugIn[] { new LoadControl_Plugin.LoadControl_Plugin(), new Load_Plugin.Load_Plugin(), new PowerMeter_Plugin.PowerMeter_Plugin() }))
            {
                Base<LoadControl_Plugin.LoadControl_Base>("LoadControl_Base");
                eve.Set(141, "3500");
                Assert.NotNull(eve.WaitWrite(143, v => v == "0"));
            }
        }

        [Fact]
        public void Counter_counts_on_times_and_seconds_on_a_fresh_database_and_keeps_them_over_a_restart()
        {
            string project = Project(
                Param(100, "switch"),
                Param(101, "text"),
                Param(102, "text"),
                Param(103, "pulse"),
                Param(104, "pulse"),
                Param(105, "text"),
                Param(106, "text", new { plugin = "Counter", componentToCount = "100", numberCounter = "101", timeCounter = "102", resetNumberCounter = "103", resetTimeCounter = "104", seconds = "105", textFormat = "{0}d {1}h {2}m {3}s" }));
            using (EveStandIn eve = StartProgram(project, new PlugIn[] { new Counter_Plugin.Counter_Plugin() }, "Counter"))
            {
                Counter_Plugin.Counter_Base b = Base<Counter_Plugin.Counter_Base>("Counter_Base");
                Assert.NotNull(eve.WaitWrite(101, v => v == "0"));
                eve.Set(100, "true");
                Assert.NotNull(eve.WaitWrite(101, v => v == "1"));
                Assert.NotNull(eve.WaitWrite(102, v => v == "0d 0h 0m 2s", 5000));
                eve.Set(100, "false");
                // switched off, the seconds are saved
                Assert.True(EveStandIn.WaitFor(() => b.db.QueryAsync<Counter.widgetFunction.recordData>("SELECT * FROM components_stats").Result.Any(r => r.timer >= 2)));
            }
            using (EveStandIn eve = StartProgram(project, new PlugIn[] { new Counter_Plugin.Counter_Plugin() }))
            {
                Base<Counter_Plugin.Counter_Base>("Counter_Base");
                Assert.NotNull(eve.WaitWrite(101, v => v == "1"));
                Assert.NotNull(eve.WaitWrite(102, v => double.Parse(v, CultureInfo.InvariantCulture) >= 2));
            }
        }

        [Fact]
        public void DimmerControl_short_presses_switch_and_a_long_press_ramps_the_dimmer()
        {
            string project = Project(
                Param(40, "switch"),
                Param(41, "switch"),
                Param(42, "switch"),
                Param(43, "tuner"),
                Param(44, "text", null, "{\"plugin\":\"DimmerControl\",\"mode\":\"upDown\",\"upComponent\":\"41\",\"downComponent\":\"42\",\"dimmerComponent\":\"43\",\"component\":\"None\",\"onOffComponent\":\"40\",\"longPressTime\":\"300\",\"delayBetweenDimmingStepsMs\":\"100\",\"stepValue\":\"100\",\"scenarioUpComponent\":\"None\",\"scenarioDownComponent\":\"None\"}"));
            using (EveStandIn eve = StartProgram(project, new PlugIn[] { new DimmerControl_Plugin.DimmerControl_Plugin() }))
            {
                Base<DimmerControl_Plugin.DimmerControl_Base>("DimmerControl_Base");
                eve.Set(41, "true");
                eve.Set(41, "false");
                Assert.NotNull(eve.WaitWrite(40, v => v == "1"));
                Assert.True(EveStandIn.WaitFor(() => eve.Parameter(40).getValueAsBoolean()));
                eve.Set(42, "true");
                eve.Set(42, "false");
                Assert.NotNull(eve.WaitWrite(40, v => v == "0"));

                eve.Set(41, "true");
                Assert.NotNull(eve.WaitWrite(43, v => double.Parse(v, CultureInfo.InvariantCulture) >= 200, 5000));
                eve.Set(41, "false");
            }
        }

        [Fact]
        public void IfThen_sets_the_then_and_else_components_by_its_condition()
        {
            string project = Project(
                Param(50, "text"),
                Param(51, "switch"),
                Param(52, "text", new
                {
                    plugin = "ifthen", triggerComponent = "None", andComponent = "None", ifcomponent = "50", condition = "greater", checkValue = "10",
                    ifcomponent1 = "None", thencomponent = "51", setValue = "on", ignoreStartupValue = "false", elsecomponent = "51", setElseValue = "off",
                    thenvaluecomponent = "None", elsevaluecomponent = "None", checkComponentValue = "None", checkComponentValue1 = "None"
                }));
            using (EveStandIn eve = StartProgram(project, new PlugIn[] { new IfThen_Plugin.IfThen_Plugin() }))
            {
                Base<IfThen_Plugin.IfThen_Base>("IfThen_Base");
                eve.Set(50, "20");
                Assert.NotNull(eve.WaitWrite(51, v => v == "1"));
                eve.Set(50, "5");
                Assert.NotNull(eve.WaitWrite(51, v => v == "0"));
            }
        }

        [Fact]
        public void Linker_copies_the_source_once_it_has_been_quiet_for_the_validation_time()
        {
            string project = Project(
                Param(60, "text"),
                Param(61, "text"),
                Param(62, "text", new { plugin = "linker", sorgente = "60", linkedComponents = "[{\"UId\":\"61\"}]", validationtime = "1", copytime = "0" }));
            using (EveStandIn eve = StartProgram(project, new PlugIn[] { new Linker_Plugin.Linker_Plugin() }))
            {
                Base<Linker_Plugin.Linker_Base>("Linker_Base");
                eve.Set(60, "primo");
                eve.Set(60, "secondo");
                Assert.NotNull(eve.WaitWrite(61, v => v == "secondo"));
                Assert.Null(eve.WaitWrite(61, v => v == "primo", 100));
            }
        }

        [Fact]
        public void FunctionsAverage_publishes_the_average_of_its_source()
        {
            string project = Project(
                Param(80, "text"),
                Param(81, "text", null, "{\"plugin\":\"Function_Average\",\"sourceComponent\":\"80\",\"everySeconds\":\"2\"}"));
            using (EveStandIn eve = StartProgram(project, new PlugIn[] { new Functions_Average_Plugin.Functions_Average_Plugin() }))
            {
                Base<Functions_Average_Plugin.Functions_Average_Base>("Functions_Average_Base");
                eve.Set(80, "10");
                Assert.NotNull(eve.WaitWrite(81, v => v == "10", 8000));
            }
        }

        [Fact]
        public void FreeSpace_writes_the_free_kilobytes_of_the_first_drive()
        {
            string project = Project(Tagged(90, "text", "Disk Free Space"));
            using (EveStandIn eve = StartProgram(project, new PlugIn[] { new FreeSpace_Plugin.FreeSpace_Plugin() }))
            {
                long kb = DriveInfo.GetDrives()[0].AvailableFreeSpace / 1024;
                EveServer.Written w = eve.WaitWrite(90);
                Assert.NotNull(w);
                Assert.True(Math.Abs(long.Parse(w.value) - kb) < 100000, w.value + " vs " + kb);
            }
        }

        [Fact]
        public void Log_writes_a_line_on_the_trigger_edge_to_the_day_month_and_today_files()
        {
            string project = Project(
                Param(110, "switch"),
                Param(111, "text"),
                Param(112, "text", new
                {
                    plugin = "log", component = "110", switchEnable = "None", Edge = "Up", title = "Allarme", filename = "prova.txt",
                    info1 = "111", logonchange1 = "false", info2 = "None", info3 = "None", info4 = "None", content = "valore #1", everyseconds = ""
                }));
            string logs = Path.Combine(EntryDir, "plugins", "Log", "logs");
            string day = Path.Combine(logs, DateTime.Today.ToString("yyyy-MM"), DateTime.Today.ToString("yyyy-MM-dd") + "_prova.txt");
            string month = Path.Combine(logs, DateTime.Today.ToString("yyyy-MM"), DateTime.Today.ToString("yyyy-MM") + "_prova.txt");
            string today = Path.Combine(logs, "today_prova.txt");
            foreach (string f in new[] { day, month, today }) if (File.Exists(f)) File.Delete(f);
            using (EveStandIn eve = StartProgram(project, new PlugIn[] { new Log_Plugin.Log_Plugin() }))
            {
                Base<Log_Plugin.Log_Base>("Log_Base");
                eve.Set(111, "42");
                Assert.True(EveStandIn.WaitFor(() => eve.Parameter(111).getValueAsString() == "42"));
                eve.Set(110, "true");
                foreach (string f in new[] { day, month, today })
                    Assert.True(EveStandIn.WaitFor(() => File.ReadAllText(f).TrimEnd().EndsWith(",Allarme,valore 42")), f);
                // the falling edge writes nothing
                eve.Set(110, "false");
                System.Threading.Thread.Sleep(1500);
                Assert.Single(File.ReadAllLines(day));
            }
        }
    }
}
