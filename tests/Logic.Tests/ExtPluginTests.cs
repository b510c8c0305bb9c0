using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using GarvoTix;
using Logic.Components.EVE;
using MessagingServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Logic.Tests
{
    /// <summary>
    /// External plug-ins 001, 002, 004, 005, 013 and the built-in Irrigation: each is set up as Main
    /// does (Init, Setup, its components in LogicManager.componentList, which passes every change on)
    /// against EVE Base on the EVE stand-in; the settings go in through updateInfo (what POST
    /// /pluginconfig calls) and come back through getInfo (GET /getinfo).
    /// </summary>
    [Collection("EVE")]
    public class ExtPluginTests
    {
        static JObject Param(int id, string type, object customData = null)
        {
            return new JObject
            {
                ["UId"] = id.ToString(),
                ["type"] = type,
                ["name"] = "Casa.P" + id,
                ["usertitle"] = "P" + id,
                ["customData"] = customData == null ? "" : JObject.FromObject(customData).ToString(Formatting.None),
                ["tags"] = "",
                ["icons"] = new JArray()
            };
        }

        static string Project(params JObject[] components)
        {
            JObject p = JObject.Parse(EveStandIn.DefaultProjectJson);
            p["Components"] = new JArray(components);
            return p.ToString();
        }

        /// <summary>
        /// EVE Base on the stand-in, then the plug-in as Main sets it up; beforeReady runs before
        /// EVE Base reports the components ready again. configKey: the plug-in's config folder, emptied first.
        /// </summary>
        static EveStandIn StartProgram(string project, string configKey, PlugIn plugin, Action<EveStandIn> beforeReady = null)
        {
            string configDir = Path.Combine(PlugIn.exeFolder(), "plugins", configKey, "config");
            if (Directory.Exists(configDir))
                Directory.Delete(configDir, true);
            EVESuperBase.searchList.Clear();
            EveStandIn eve = EveStandIn.Start(project);
            eve.StartEveBase();
            Assert.True(eve.WaitReady(), "EVE Base not ready");
            LogicManager.componentList.Clear();
            foreach (Component c in PlugIn.globalComponentList.toList())
                LogicManager.componentList.Add(c);
            PlugIn.globalComponentList = LogicManager.componentList;
            plugin.Init();
            ComponentList list;
            plugin.Setup(out list);
            foreach (Component c in list.toList())
                PlugIn.globalComponentList.Add(c);
            foreach (Component c in list.toList())
                c.initAfterConfigLoad(PlugIn.globalComponentList);
            if (beforeReady != null)
                beforeReady(eve);
            eve.EveBase.OnComponentsDataReady();
            return eve;
        }

        static Component Base(string originalUID)
        {
            return PlugIn.globalComponentList.searchOriginalUID(originalUID);
        }

        /// <summary>Saves the settings as the settings page does; the on/off switch (if it follows) is on.</summary>
        static void Configure(Component b, string onOffUid, object config)
        {
            b.updateInfo(JsonConvert.SerializeObject(config));
            Assert.Equal("enabled", (string)JObject.Parse(b.getInfo())["pluginStatus"]);
            if (onOffUid != null)
                Assert.Equal("true", PlugIn.globalComponentList.searchUID(onOffUid).value.ToString().ToLower());
        }

        static string Uid(EveStandIn eve, int id)
        {
            Assert.True(EveStandIn.WaitFor(() => eve.Parameter(id) != null && eve.Parameter(id).value != null), "parameter " + id);
            return eve.Parameter(id).uid;
        }

        static object Relation(string left, string right, string way)
        {
            return new { leftUid = left, leftName = left, leftCategory = "EVESwitch", way, rightUid = right, rightName = right, rightCategory = "EVESwitch" };
        }

        [Fact]
        public void Bridge001_mirrors_a_control_and_skips_only_the_relation_that_echoes()
        {
            string project = Project(Param(1, "switch"), Param(2, "switch"), Param(3, "switch"), Param(4, "switch"));
            using (EveStandIn eve = StartProgram(project, "universalgateway", new Bridge_Plugin.Bridge_Plugin()))
            {
                string s1 = Uid(eve, 1), s2 = Uid(eve, 2), s3 = Uid(eve, 3), s4 = Uid(eve, 4);
                Component b = Base("Bridge_Base");
                Configure(b, "UniversalGatewayOnOff", new { pluginStatus = "enabled", relations = new[] { Relation(s2, s4, "left"), Relation(s1, s2, "both"), Relation(s1, s3, "left") } });

                eve.Set(2, "on");
                Assert.NotNull(eve.WaitWrite(4, v => v == "1"));
                // s2 changed under 3 s ago: s1 -> s2 is an echo and skipped, s1 -> s3 still runs
                eve.Set(1, "on");
                Assert.NotNull(eve.WaitWrite(3, v => v == "1"));

                PlugIn.globalComponentList.searchUID("UniversalGatewayOnOff").updateValue("false", false);
                Assert.Equal("disabled", (string)JObject.Parse(b.getInfo())["pluginStatus"]);
                eve.Set(2, "off");
                Assert.Null(eve.WaitWrite(4, v => v == "0", 1000));
            }
        }

        [Fact]
        public void Bridge001_a_relation_with_no_way_runs_one_way_and_the_next_relations_still_run()
        {
            string project = Project(Param(1, "switch"), Param(2, "switch"), Param(3, "switch"));
            using (EveStandIn eve = StartProgram(project, "universalgateway", new Bridge_Plugin.Bridge_Plugin()))
            {
                string s1 = Uid(eve, 1), s2 = Uid(eve, 2), s3 = Uid(eve, 3);
                Configure(Base("Bridge_Base"), "UniversalGatewayOnOff", new { pluginStatus = "enabled", relations = new[] { Relation(s1, s2, null), Relation(s1, s3, "left") } });

                eve.Set(1, "on");
                Assert.NotNull(eve.WaitWrite(2, v => v == "1"));
                Assert.NotNull(eve.WaitWrite(3, v => v == "1"));
            }
        }

        [Fact]
        public void ChromoTherapy002_runs_the_colour_steps_on_the_light_then_resets_the_starter()
        {
            string project = Project(Param(1, "switch"), Param(4, "color"));
            using (EveStandIn eve = StartProgram(project, "colorsequencer", new ChromoTherapy_Plugin.ChromoTherapy_Plugin(), e =>
            {
                object item = new { uid = Uid(e, 1), name = "Luce", category = "EVESwitch" };
                object light = new { uid = Uid(e, 4), name = "RGB", category = "EVEColor" };
                Configure(Base("ColorSequencer_Base"), "ColorSequencerPluginOnOff", new
                {
                    pluginStatus = "enabled",
                    lastConfigIndex = "0",
                    configurations = new[] { new { starters = new[] { item }, destinations = new[] { light }, colors = new[] { new { rgb = "255,0,0", timer = "0" }, new { rgb = "0,0,255", timer = "0" } } } }
                });
            }))
            {
                eve.Set(1, "on");
                Assert.NotNull(eve.WaitWrite(4, v => v == "255"));
                Assert.NotNull(eve.WaitWrite(4, v => v == (255 * 256 * 256).ToString()));
                Assert.NotNull(eve.WaitWrite(4, v => v == "0"));
                Assert.NotNull(eve.WaitWrite(1, v => v == "0"));
            }
        }

        [Fact]
        public void ChromoTherapy002_on_off_switch_works_with_no_configuration()
        {
            using (EveStandIn eve = StartProgram(Project(Param(1, "switch")), "colorsequencer", new ChromoTherapy_Plugin.ChromoTherapy_Plugin()))
            {
                Component b = Base("ColorSequencer_Base");
                PlugIn.globalComponentList.searchUID("ColorSequencerPluginOnOff").updateValue("true", false);
                Assert.Equal("enabled", (string)JObject.Parse(b.getInfo())["pluginStatus"]);
            }
        }

        /// <summary>Switch 1 starts red (step of timer seconds) on the colour light 4.</summary>
        static void ConfigureRed(EveStandIn e, string timer)
        {
            object item = new { uid = Uid(e, 1), name = "Luce", category = "EVESwitch" };
            object light = new { uid = Uid(e, 4), name = "RGB", category = "EVEColor" };
            Configure(Base("ColorSequencer_Base"), "ColorSequencerPluginOnOff", new
            {
                pluginStatus = "enabled",
                lastConfigIndex = "0",
                configurations = new[] { new { starters = new[] { item }, destinations = new[] { light }, colors = new[] { new { rgb = "255,0,0", timer } } } }
            });
        }

        [Fact]
        public void ChromoTherapy002_a_malformed_step_ends_only_its_sequence()
        {
            // the test host only logs an exception that would end Logic.exe
            object unhandled = null;
            UnhandledExceptionEventHandler seen = (o, a) => unhandled = a.ExceptionObject;
            AppDomain.CurrentDomain.UnhandledException += seen;
            using (EveStandIn eve = StartProgram(Project(Param(1, "switch"), Param(4, "color")), "colorsequencer", new ChromoTherapy_Plugin.ChromoTherapy_Plugin(), e => ConfigureRed(e, "x")))
            {
                eve.Set(1, "on");
                Assert.NotNull(eve.WaitWrite(4, v => v == "255"));
                // the step's thread ends on the malformed timer; a light whose sequence still runs is not started again
                System.Threading.Thread.Sleep(1000);
                lock (eve.Server.Writes) eve.Server.Writes.Clear();
                eve.Set(1, "off");
                Assert.NotNull(eve.WaitWrite(4, v => v == "0"));
                eve.Set(1, "on");
                Assert.NotNull(eve.WaitWrite(4, v => v == "255"));
            }
            AppDomain.CurrentDomain.UnhandledException -= seen;
            Assert.Null(unhandled);
        }

        [Fact]
        public void ChromoTherapy002_switching_the_plugin_off_stops_the_sequence_at_once()
        {
            using (EveStandIn eve = StartProgram(Project(Param(1, "switch"), Param(4, "color")), "colorsequencer", new ChromoTherapy_Plugin.ChromoTherapy_Plugin(), e => ConfigureRed(e, "2")))
            {
                eve.Set(1, "on");
                Assert.NotNull(eve.WaitWrite(4, v => v == "255"));
                PlugIn.globalComponentList.searchUID("ColorSequencerPluginOnOff").updateValue("false", false);
                Assert.NotNull(eve.WaitWrite(4, v => v == "0", 1000));
                Assert.NotNull(eve.WaitWrite(1, v => v == "0", 1000));
                // the step's thread ends after its sleep, finding the starter off
                System.Threading.Thread.Sleep(2000);
            }
        }

        [Fact]
        public void CommandShortcut004_link_sets_the_component_and_rows_keep_name_and_parameter_name()
        {
            using (EveStandIn eve = StartProgram(Project(Param(1, "switch")), "commandshortcut", new CommandShortcut_Plugin.CommandShortcut_Plugin()))
            {
                Component b = Base("CommandShortcut_Base");
                Configure(b, null, new
                {
                    pluginStatus = "enabled",
                    response = new[] { new { id = 0, uid = Uid(eve, 1), name = "Luce sala", parameterName = "Casa.P1", link = "", valueToSet = "true", icon = "img/icons/luce.png" } }
                });

                JObject row = (JObject)JObject.Parse(b.getData("all|x|x"))["componentLogics"].Single();
                Assert.Equal("Luce sala", (string)row["name"]);
                Assert.Equal("Casa.P1", (string)row["parameterName"]);
                string link = (string)row["link"];
                Assert.False(string.IsNullOrEmpty(link));

                string page = b.getData(Uri.EscapeDataString("lnk|" + link + "|0"));
                Assert.Contains("Luce sala has been set to On", page);
                Assert.NotNull(eve.WaitWrite(1, v => v == "1"));

                Assert.Equal("{\"cmd\":\"ok\"}", b.getData("del|x|" + row["id"]));
                Assert.Contains("Cannot find link", b.getData("lnk|" + link + "|0"));
            }
        }

        [Fact]
        public void CommandShortcut004_ico_lists_the_icon_shipped_with_the_plugin()
        {
            using (BootedProgram logic = new BootedProgram())
            {
                JObject icons = JObject.Parse(logic.Get("/getdata?id=CommandShortcut_Base&params=ico|x|x"));
                Assert.Equal("img*icons*blank.png", (string)icons["icons"].Single()["path"]);
            }
        }

        [Fact]
        public void ConditionalEmail005_mails_the_group_when_the_rule_holds_once_per_pause_and_sends_a_test_mail()
        {
            using (SmtpSink smtp = new SmtpSink { Verbose = false })
            {
                smtp.Start();
                using (EveStandIn eve = StartProgram(Project(Param(1, "switch")), "conditionalemail", new ConditionalEmail_Plugin.ConditionalEmail_Plugin()))
                {
                    Component b = Base("ConditionalEmail_Base");
                    Configure(b, "ConditionalEmailPluginOnOff", new
                    {
                        pluginStatus = "enabled",
                        emailAccountSettings = new { serverAddress = "127.0.0.1", port = smtp.Port.ToString(), username = "logic@casa.it", password = "pw", ssl = "disabled" },
                        emailGroups = new[] { new { name = "famiglia", emails = new[] { "anna@casa.it", "luca@casa.it" } } },
                        response = new[] { new { uid = Uid(eve, 1), name = "Luce", category = "EVESwitch", value = "=on", minutes = 1, componentLogicToEmail = new { emailGroupName = "famiglia", emailObject = "Luce accesa", emailBody = "<b>luce</b>" } } }
                    });

                    eve.Set(1, "on");
                    Assert.NotNull(smtp.WaitFor(m => m.To.Contains("anna@casa.it") && m.Data.Contains("Luce accesa")));
                    Assert.NotNull(smtp.WaitFor(m => m.To.Contains("luca@casa.it")));
                    // within the pause the rule holds again but mails nobody
                    eve.Set(1, "off");
                    eve.Set(1, "on");
                    Assert.True(EveStandIn.WaitFor(() => eve.Parameter(1).getValueAsString() == "TRUE"));
                    System.Threading.Thread.Sleep(500);
                    Assert.Equal(2, smtp.Messages.Count);

                    Assert.Contains("test email sent", b.getData("testmail|famiglia|marco@casa.it"));
                    Assert.NotNull(smtp.WaitFor(m => m.To.Contains("marco@casa.it")));
                }
            }
        }

        [Fact]
        public void ConditionalEmail005_a_mail_the_server_does_not_take_is_reported_and_goes_out_with_the_next()
        {
            int port;
            using (SmtpSink down = new SmtpSink { Verbose = false })
            {
                down.Start();
                port = down.Port;
            }
            using (EveStandIn eve = StartProgram(Project(Param(1, "switch")), "conditionalemail", new ConditionalEmail_Plugin.ConditionalEmail_Plugin()))
            {
                Component b = Base("ConditionalEmail_Base");
                Configure(b, "ConditionalEmailPluginOnOff", new { pluginStatus = "enabled", emailAccountSettings = new { serverAddress = "127.0.0.1", port = port.ToString(), username = "logic@casa.it", password = "pw", ssl = "disabled" } });
                // nothing listens on the port yet
                Assert.Contains("test email not sent", b.getData("testmail|famiglia|marco@casa.it"));
                using (SmtpSink smtp = new SmtpSink { Verbose = false })
                {
                    smtp.Start(port);
                    Assert.Contains("test email sent", b.getData("testmail|famiglia|anna@casa.it"));
                    Assert.NotNull(smtp.WaitFor(m => m.To.Contains("marco@casa.it")));
                    Assert.NotNull(smtp.WaitFor(m => m.To.Contains("anna@casa.it")));
                }
            }
        }

        [Fact]
        public void LightSaver013_dims_a_light_and_schedules_the_switch_off_until_disabled()
        {
            string project = Project(Param(1, "switch"), Param(3, "slider", new { min = "0", max = "1000" }));
            using (EveStandIn eve = StartProgram(project, "lightsaver", new LightSaver_Plugin.LightSaver_Plugin()))
            {
                string luce = Uid(eve, 1);
                Component b = Base("LightSaver_Base");
                Configure(b, "LightSaverPluginOnOff", new
                {
                    pluginStatus = "enabled",
                    response = new[] { new { id = luce, percentuale = 0, minuti = 1 }, new { id = Uid(eve, 3), percentuale = 30, minuti = 0 } }
                });

                eve.Set(3, "0.9");
                Assert.NotNull(eve.WaitWrite(3, v => v == "0.3"));
                eve.Set(1, "on");
                Assert.True(EveStandIn.WaitFor(() => b.getRunningTimersUidsByComponent(b).Contains(luce)), "no switch-off timer");

                PlugIn.globalComponentList.searchUID("LightSaverPluginOnOff").updateValue("false", false);
                Assert.Empty(b.getRunningTimersUidsByComponent(b));
            }
        }

        [Fact]
        public void LightSaver013_switching_it_on_schedules_the_lights_already_on()
        {
            using (EveStandIn eve = StartProgram(Project(Param(1, "switch")), "lightsaver", new LightSaver_Plugin.LightSaver_Plugin()))
            {
                string luce = Uid(eve, 1);
                Component b = Base("LightSaver_Base");
                b.updateInfo(JsonConvert.SerializeObject(new { pluginStatus = "disabled", response = new[] { new { id = luce, percentuale = 0, minuti = 1 } } }));
                eve.Set(1, "on");
                Assert.True(EveStandIn.WaitFor(() => eve.Parameter(1).getValueAsString() == "TRUE"));

                PlugIn.globalComponentList.searchUID("LightSaverPluginOnOff").updateValue("true", false);
                Assert.True(EveStandIn.WaitFor(() => b.getRunningTimersUidsByComponent(b).Contains(luce)), "no switch-off timer");
            }
        }

        [Fact]
        public void Irrigation_manual_zone_runs_with_the_main_pump_over_getdata()
        {
            string project = Project(Param(21, "switch"), Param(22, "switch"));
            using (EveStandIn eve = StartProgram(project, "irrigation", new Irrigation_Plugin.Irrigation_Plugin()))
            {
                string zone = Uid(eve, 21), pump = Uid(eve, 22);
                Component b = Base("Irrigation_Base");
                var days = new { monday = true, tuesday = true, wednesday = true, thursday = true, friday = true, saturday = true, sunday = true };
                Configure(b, "IrrigationPluginOnOff", new
                {
                    pluginStatus = "enabled",
                    autoMode = false,
                    zoneSettings = new[] { new { uid = zone, name = "Prato", startAt = "06:00", minutes = "5", included = true, irrigationDays = days } },
                    response = new string[0]
                });
                Assert.Contains("main pump saved", b.getData(pump + "|pressometer"));
                try
                {
                    Assert.Equal("{\"running\":[{\"uid\":\"" + zone + "\"}]}", b.getData(zone + "|start|5"));
                    Assert.NotNull(eve.WaitWrite(22, v => v == "1"));
                    Assert.NotNull(eve.WaitWrite(21, v => v == "1"));
                    Assert.True(EveStandIn.WaitFor(() => eve.Parameter(22).getValueAsString() == "TRUE"));
                    // the server's echo of the zone's switch-on reaches the program before the stop
                    System.Threading.Thread.Sleep(300);

                    Assert.Equal("{\"running\":[]}", b.getData(zone + "|stop"));
                    Assert.NotNull(eve.WaitWrite(21, v => v == "0"));
                    Assert.NotNull(eve.WaitWrite(22, v => v == "0"));
                }
                finally
                {
                    // the scheduler thread outlives the test: leave it no pump to switch off
                    b.getData("|pressometer");
                }
            }
        }

        [Fact]
        public void Irrigation_saving_the_settings_keeps_the_main_pump()
        {
            using (EveStandIn eve = StartProgram(Project(Param(22, "switch")), "irrigation", new Irrigation_Plugin.Irrigation_Plugin()))
            {
                string pump = Uid(eve, 22);
                Component b = Base("Irrigation_Base");
                Assert.Contains("main pump saved", b.getData(pump + "|pressometer"));
                try
                {
                    Configure(b, "IrrigationPluginOnOff", new { pluginStatus = "enabled", autoMode = false, zoneSettings = new object[0], response = new string[0] });
                    Assert.Equal(pump, (string)JObject.Parse(b.getInfo())["pressometerUid"]);
                }
                finally
                {
                    b.getData("|pressometer");
                }
            }
        }

        /// <summary>
        /// Irrigation on a project whose 13 is its widget (garden model, cycle counter 12): the
        /// model is in before the components are reported ready, and the widget is built.
        /// </summary>
        static EveStandIn StartIrrigation(string project, string garden)
        {
            EveStandIn eve = StartProgram(project, "irrigation", new Irrigation_Plugin.Irrigation_Plugin(), e =>
            {
                e.Set(13, garden);
                e.Set(12, "1");
                Assert.True(EveStandIn.WaitFor(() => e.Parameter(13).getValueAsString() == garden));
            });
            bool built = EveStandIn.WaitFor(() => ((Irrigation_Plugin.Irrigation_Base)Base("Irrigation_Base")).widgets.Count == 1);
            if (!built) eve.Dispose();
            Assert.True(built, "no widget");
            return eve;
        }

        [Fact]
        public void Irrigation_widget_waters_each_zone_of_the_garden_model_for_its_time()
        {
            string garden = "[{\"zoneSelected\":\"0\",\"maskDays\":\"127\",\"enabled\":\"True\",\"duration\":\"00:00:01\"}]";
            string project = Project(Param(1, "switch"), Param(2, "switch"), Param(12, "tuner"),
                Param(13, "info-text", new { plugin = "Irrigation", linkedcomponents = "[{\"UId\":\"1\"}]", startIrrigation = "2", rainsensor = "None", dischargevalue = "None", dischargeTime = "0", cyclecounter = "12" }));
            using (EveStandIn eve = StartIrrigation(project, garden))
            {
                eve.Set(2, "on");
                Assert.NotNull(eve.WaitWrite(1, v => v == "1"));
                Assert.NotNull(eve.WaitWrite(1, v => v == "0"));
                Assert.NotNull(eve.WaitWrite(2, v => v == "0", 15000));
            }
        }

        [Fact]
        public void Irrigation_discharge_valve_stops_the_watering_and_closes_after_its_time()
        {
            string garden = "[{\"zoneSelected\":\"0\",\"maskDays\":\"127\",\"enabled\":\"True\",\"duration\":\"00:10:00\"}]";
            string project = Project(Param(1, "switch"), Param(2, "switch"), Param(3, "switch"), Param(12, "tuner"),
                Param(13, "info-text", new { plugin = "Irrigation", linkedcomponents = "[{\"UId\":\"1\"}]", startIrrigation = "2", rainsensor = "None", dischargevalue = "3", dischargeTime = "1", cyclecounter = "12" }));
            using (EveStandIn eve = StartIrrigation(project, garden))
            {
                eve.Set(2, "on");
                Assert.NotNull(eve.WaitWrite(1, v => v == "1"));
                // the valve writes start off; its echo stops the cycle and closes the zone
                eve.Set(3, "on");
                Assert.NotNull(eve.WaitWrite(2, v => v == "0"));
                Assert.NotNull(eve.WaitWrite(1, v => v == "0"));
                Assert.NotNull(eve.WaitWrite(3, v => v == "0"));
            }
        }

        [Fact]
        public void Plugins_folder_loads_each_external_plugin_through_mef_with_its_base()
        {
            string dir = Path.Combine(PlugIn.exeFolder(), "plugins");
            Directory.CreateDirectory(dir);
            Type[] plugins = { typeof(Bridge_Plugin.Bridge_Plugin), typeof(ChromoTherapy_Plugin.ChromoTherapy_Plugin), typeof(CommandShortcut_Plugin.CommandShortcut_Plugin), typeof(ConditionalEmail_Plugin.ConditionalEmail_Plugin), typeof(LightSaver_Plugin.LightSaver_Plugin) };
            foreach (Type t in plugins)
                File.Copy(t.Assembly.Location, Path.Combine(dir, Path.GetFileName(t.Assembly.Location)), true);

            // as Logic.cs does
            DirectoryCatalog dc = new DirectoryCatalog(dir);
            CompositionContainer container = new CompositionContainer(dc);
            List<PlugIn> loaded = container.GetExportedValues<GarvoTix.GarvoTix>().Cast<PlugIn>().ToList();
            PlugIn.globalComponentList = LogicManager.componentList;
            LogicManager.componentList.Clear();
            foreach (PlugIn p in loaded)
            {
                p.Init();
                ComponentList cn;
                p.Setup(out cn);
                foreach (Component c in cn.toList())
                    LogicManager.componentList.Add(c);
            }
            foreach (string b in new[] { "Bridge_Base", "ColorSequencer_Base", "CommandShortcut_Base", "ConditionalEmail_Base", "LightSaver_Base" })
                Assert.True(LogicManager.componentList.toList().Exists(c => c.name == b), b + " missing");
            LogicManager.componentList.Clear();
        }
    }
}
