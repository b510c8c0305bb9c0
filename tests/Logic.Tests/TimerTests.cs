using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using GarvoTix;
using Logic.Components.EVE;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Logic.Tests
{
    /// <summary>
    /// WeekTimer, WeekTimerCalendar, WeekCalendar, remoteScenario, Force_Timer: each plug-in is set up as
    /// Main does against EVE Base on the EVE stand-in, whose project carries the plug-ins' settings in the
    /// parameters' customData. The panel's EdenLogic commands are frames written on the widget's
    /// parameter; tunnel requests go through the parameter 999998. Every test uses its own parameter ids
    /// (the EdenLogic parser and the WeekTimer storage are shared by the whole process).
    /// </summary>
    [Collection("EVE")]
    public class TimerTests
    {
        const uint Tunnel = 999998;
        static int frameId = 7000;

        static TimerTests()
        {
            foreach (string name in new[] { "WeekTimer", "remoteScenario", "ForceTimer" })
            {
                string db = Path.Combine(PlugIn.exeFolder(), "plugins", name, "config", "plugindb.sqlite");
                if (File.Exists(db)) File.Delete(db);
            }
        }

        static JObject Param(int id, string type, object customData = null)
        {
            return new JObject
            {
                ["UId"] = id.ToString(),
                ["type"] = type,
                ["name"] = "Casa.T" + id,
                ["usertitle"] = "T" + id,
                ["customData"] = customData == null ? "" : JObject.FromObject(customData).ToString(Formatting.None),
                ["tags"] = "",
                ["icons"] = new JArray()
            };
        }

        static string Project(params JObject[] components)
        {
            JObject p = JObject.Parse(EveStandIn.DefaultProjectJson);
            p["Components"] = new JArray(new[] { Param((int)Tunnel, "text") }.Concat(components));
            return p.ToString();
        }

        /// <summary>
        /// EVE Base on the stand-in, whose parameters hold the given values when the program starts, then
        /// the plug-ins as Main sets them up; EVE Base then reports the components ready to them.
        /// </summary>
        static EveStandIn StartProgram(string project, Dictionary<uint, string> values, params PlugIn[] plugins)
        {
            EVESuperBase.searchList.Clear();
            EveStandIn eve = EveStandIn.Start(project);
            if (values != null)
                foreach (var v in values) eve.Set(v.Key, v.Value);
            eve.StartEveBase();
            Assert.True(eve.WaitReady(), "EVE Base not ready");
            if (values != null)
                foreach (var v in values) Assert.True(EveStandIn.WaitFor(() => eve.Parameter((int)v.Key).getValueAsString() == v.Value));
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

        /// <summary>A panel command frame (EdenLogic) as the app writes it on the widget's parameter.</summary>
        static string Command(string cmd, object args)
        {
            int id = Interlocked.Increment(ref frameId);
            return "{\"src\":\"app@eve\",\"fid\":\"" + id + "\",\"msg\":{\"mid\":\"" + id + "\",\"cmd\":\"" + cmd + "\",\"args\":" + JObject.FromObject(args).ToString(Formatting.None) + "}}";
        }

        /// <summary>The args of the first frame with this command the program writes on the parameter after now.</summary>
        static JObject Reply(EveStandIn eve, uint id, string cmd, Action send)
        {
            int before;
            lock (eve.Server.Writes) before = eve.Server.Writes.Count;
            send();
            JObject args = null;
            Assert.True(EveStandIn.WaitFor(() =>
            {
                lock (eve.Server.Writes)
                    args = eve.Server.Writes.Skip(before).Where(w => w.id == id && w.value.Contains("\"cmd\":\"" + cmd + "\""))
                        .Select(w => (JObject)JObject.Parse(w.value)["msg"]["args"]).FirstOrDefault();
                return args != null;
            }), "no " + cmd + " written on " + id);
            return args;
        }

        /// <summary>A tunnel request from the manager app to the program (parameter values Base64, as the protocol has them).</summary>
        static string Tunneled(string plugin, string reference, params string[] keyValues)
        {
            var parameters = new Dictionary<string, string>();
            for (int i = 0; i < keyValues.Length; i += 2) parameters.Add(keyValues[i], keyValues[i + 1]);
            ELogicDataTunnelPluginType type = plugin == "timer" ? ELogicDataTunnelPluginType.Timer : ELogicDataTunnelPluginType.ForceTimer;
            return new LogicDataTunnelProtocol(type, ELogicDataTunnelCommandType.Request, LogicDataTunnelProtocol.EVEManagerID, LogicDataTunnelProtocol.EVELogicID, reference, parameters).ToString();
        }

        /// <summary>Sends a tunnel request and returns the decoded key of the response written after it.</summary>
        static string Ask(EveStandIn eve, string request, string key)
        {
            int before;
            lock (eve.Server.Writes) before = eve.Server.Writes.Count;
            eve.Set(Tunnel, request);
            string answer = null;
            Assert.True(EveStandIn.WaitFor(() =>
            {
                lock (eve.Server.Writes)
                    answer = eve.Server.Writes.Skip(before).Where(w => w.id == Tunnel)
                        .Select(w => LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(w.value, LogicDataTunnelProtocol.EVEManagerID))
                        .Where(p => p != null && p.command == ELogicDataTunnelCommandType.Response && p.parameters.ContainsKey(key))
                        .Select(p => LogicDataTunnelProtocol.DecodeBase64(p.parameters[key])).FirstOrDefault();
                return answer != null;
            }), "no answer to " + key);
            return answer;
        }

        /// <summary>An event at the current minute ("HHMMSSmm", mm: bit 0 enabled, bits 1-7 Monday..Sunday).</summary>
        static object EventNow(string value, int mask = 0xFF)
        {
            if (DateTime.Now.Second > 50) Thread.Sleep((61 - DateTime.Now.Second) * 1000);
            return new { time = DateTime.Now.ToString("HHmm") + "00" + mask.ToString("X2"), value = value, mode = "0" };
        }

        /// <summary>pluginconfig saves and mirrors the status onto the on/off switch, the switch saves the status.</summary>
        static void AssertSettingsPage(Component b, string description, string onOffUid)
        {
            Component onOff = PlugIn.globalComponentList.searchUID(onOffUid);
            b.updateInfo("{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"" + description + "\",\"pluginStatus\":\"disabled\"}");
            Assert.Equal("false", onOff.value.ToString().ToLower());
            Assert.Equal("disabled", (string)JObject.Parse(b.getInfo())["pluginStatus"]);
            onOff.updateValue("true");
            b.updateComponentFromLogic(onOff);
            Assert.Equal("enabled", (string)JObject.Parse(b.getInfo())["pluginStatus"]);
        }

        class Listener : LogicServer.Plugins.WeekTimer.WeekTimerEventBase
        {
            public string changed;
            public override void timerChanged(string componentUID) { changed = componentUID; }
        }

        /// <summary>Nothing was written on the parameter.</summary>
        static void AssertNoWrite(EveStandIn eve, uint id)
        {
            lock (eve.Server.Writes) Assert.DoesNotContain(eve.Server.Writes, w => w.id == id);
        }

        [Fact]
        public void WeekTimer_stores_the_panel_timer_answers_it_and_fires_it()
        {
            string project = Project(Param(40, "text", new { plugin = "weektimer", @default = "true" }), Param(41, "switch"));
            using (EveStandIn eve = StartProgram(project, null, new WeekTimer_Plugin.WeekTimer_Plugin()))
            {
                WeekTimer_Plugin.WeekTimer_Base b = Base<WeekTimer_Plugin.WeekTimer_Base>("WeekTimer_Base");
                Assert.Equal("WeekTimer_Plugin", (string)JObject.Parse(b.getInfo())["description"]);
                Listener listener = new Listener();
                Assert.True(WeekTimer_Plugin.WeekTimer_Base.Subscribe("EVESwitch41", listener));

                eve.Set(40, Command("timer_set", new { tid = "40", pid = "41", name = "t", enable = "1", events = new[] { EventNow("1") } }));
                Assert.NotNull(eve.WaitWrite(41, v => v == "1"));
                Assert.Equal("EVESwitch41", listener.changed);
                // once in its minute, though the widget checks every second
                Thread.Sleep(2500);
                lock (eve.Server.Writes) Assert.Single(eve.Server.Writes, w => w.id == 41);
                Assert.True(WeekTimer_Plugin.WeekTimer_Base.Unsubscribe("EVESwitch41", listener));

                JObject timer = Reply(eve, 40, "timer_get", () => eve.Set(40, Command("timer_get", new { tid = "40", pid = "41" })));
                Assert.Equal("41", (string)timer["pid"]);
                Assert.Equal("1", (string)timer["events"][0]["value"]);
            }
        }

        [Fact]
        public void WeekTimer_fires_only_on_the_days_of_its_mask_and_of_its_calendar()
        {
            string project = Project(Param(42, "text", new { plugin = "weektimer", @default = "true" }), Param(43, "switch"), Param(44, "switch"), Param(45, "switch"));
            using (EveStandIn eve = StartProgram(project, null, new WeekTimer_Plugin.WeekTimer_Plugin()))
            {
                Base<WeekTimer_Plugin.WeekTimer_Base>("WeekTimer_Base");
                string tomorrow = "[\"" + DateTime.Today.AddDays(1).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + " 00:00:00\"]";
                string today = "[\"" + DateTime.Today.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + " 00:00:00\"]";
                // the calendar of a component, set and read over the tunnel by its parameter id
                Assert.Equal(tomorrow, Ask(eve, Tunneled("timer", "44", "days_set", tomorrow, "days_get", ""), "days_get"));
                Assert.Equal(today, Ask(eve, Tunneled("timer", "45", "days_set", today, "days_get", ""), "days_get"));

                int todayBit = 1 << ((((int)DateTime.Now.DayOfWeek + 6) % 7) + 1);
                object notToday = EventNow("1", 0xFF & ~todayBit);
                eve.Set(42, Command("timer_set", new { tid = "42", pid = "43", name = "t", enable = "1", events = new[] { notToday } }));
                eve.Set(42, Command("timer_set", new { tid = "42", pid = "44", name = "t", enable = "1", events = new[] { EventNow("1") } }));
                eve.Set(42, Command("timer_set", new { tid = "42", pid = "45", name = "t", enable = "1", events = new[] { EventNow("1") } }));
                // the timers are checked in the order they were set: 43 and 44 were passed over when 45 fired
                Assert.NotNull(eve.WaitWrite(45, v => v == "1"));
                AssertNoWrite(eve, 43);
                AssertNoWrite(eve, 44);
            }
        }

        [Fact]
        public void WeekTimerCalendar_activates_the_week_timer_of_the_day_at_start()
        {
            string project = Project(
                Param(50, "text", new { plugin = "weektimer", @default = "true" }),
                Param(51, "text", new { plugin = "weektimer", @default = "false" }),
                Param(52, "switch"), Param(53, "switch"),
                Param(54, "text", new { plugin = "WeekTimerCalendar", @default = "false", weekselector = "None", weeks = "" }));
            string calendar = "{\"timers\":[{\"tid\":\"51\",\"days\":[\"" + DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "\"]}]}";
            using (EveStandIn eve = StartProgram(project, new Dictionary<uint, string> { { 54, calendar } },
                new WeekTimer_Plugin.WeekTimer_Plugin(), new WeekTimerCalendar_Plugin.WeekTimerCalendar_Plugin()))
            {
                Base<WeekTimer_Plugin.WeekTimer_Base>("WeekTimer_Base");
                WeekTimerCalendar_Plugin.WeekTimerCalendar_Base b = Base<WeekTimerCalendar_Plugin.WeekTimerCalendar_Base>("WeekTimerCalendar_Base");
                Assert.Equal("WeekTimerCalendar_Plugin", (string)JObject.Parse(b.getInfo())["description"]);

                // the default week timer 50 gives way to 51, the one of today's date
                eve.Set(50, Command("timer_set", new { tid = "50", pid = "52", name = "t", enable = "1", events = new[] { EventNow("1") } }));
                eve.Set(51, Command("timer_set", new { tid = "51", pid = "53", name = "t", enable = "1", events = new[] { EventNow("1") } }));
                Assert.NotNull(eve.WaitWrite(53, v => v == "1"));
                Thread.Sleep(1500);
                AssertNoWrite(eve, 52);
            }
        }

        [Fact]
        public void RemoteScenario_stores_the_panel_scenario_and_replays_it_on_the_trigger()
        {
            string project = Project(
                Param(60, "text", new { plugin = "remoteScenario", input = "61", edge = "Up" }),
                Param(61, "switch"),
                Param(62, "slider", new { min = "0", max = "100", step = "1", digits = "0" }),
                Param(63, "switch"));
            using (EveStandIn eve = StartProgram(project, null, new remoteScenario_Plugin.remoteScenario_Plugin()))
            {
                remoteScenario_Plugin.remoteScenario_Base b = (remoteScenario_Plugin.remoteScenario_Base)PlugIn.globalComponentList.searchOriginalUID("remoteScenario_Base");
                // with no scenario stored yet the widget starts idle
                Assert.NotNull(eve.WaitWrite(60, v => v.Contains("remotescenario_value_set"), 20000));

                var records = new[] { new { pid = "62", value = "0.5" }, new { pid = "63", value = "1" } };
                JObject set = Reply(eve, 60, "remotescenario_set", () => eve.Set(60, Command("remotescenario_set", new { records = records })));
                Assert.Equal("0", (string)set["error"]);
                JObject get = Reply(eve, 60, "remotescenario_get", () => eve.Set(60, Command("remotescenario_get", new { })));
                Assert.Equal("62", (string)get["scenario"][0]["pid"]);

                eve.Set(61, "1");
                // the slider's 50 (0.5 of 0..100) reaches the server normalised
                Assert.NotNull(eve.WaitWrite(62, v => double.Parse(v, CultureInfo.InvariantCulture) == 0.5));
                Assert.NotNull(eve.WaitWrite(63, v => v == "1"));

                AssertSettingsPage(b, "remoteScenario_Plugin", "remoteScenarioOnOff");
            }
        }

        [Fact]
        public void ForceTimer_stores_the_forced_timers_and_holds_the_value_until_the_end()
        {
            string project = Project(Param(70, "switch"));
            using (EveStandIn eve = StartProgram(project, null, new Force_Timer_Plugin.Force_Timer_Plugin()))
            {
                Force_Timer_Plugin.Force_Timer_Base b = Base<Force_Timer_Plugin.Force_Timer_Base>("Force_Timer_Base");
                MethodInfo minuteTick = typeof(Force_Timer_Plugin.Force_Timer_Base).GetMethod("TimingEvents_MinuteChanged", BindingFlags.NonPublic | BindingFlags.Instance);
                EVESwitch sw = (EVESwitch)eve.Parameter(70);
                DateTime now = DateTime.Now;

                // from the start (within the coming minute) the value is forced and held
                string forced = ForceTimerModel.ToJSON(new List<ForceTimerModel> { new ForceTimerModel(now.AddSeconds(30), now.AddMinutes(10), "1", "") });
                eve.Set(Tunnel, Tunneled("forcetimer", "70", "set", forced));
                Assert.Equal(forced, Ask(eve, Tunneled("forcetimer", "70", "get", ""), "get").Replace("\"componentID\":\"70\"", "\"componentID\":\"\""));
                minuteTick.Invoke(b, new object[] { null, EventArgs.Empty });
                Assert.NotNull(eve.WaitWrite(70, v => v == "1"));
                sw.updateValue("FALSE");
                Assert.Equal("TRUE", sw.getValueAsString().ToUpper());

                // at the end (within the coming minute) it is released; a start already past does not apply again
                string ending = ForceTimerModel.ToJSON(new List<ForceTimerModel> { new ForceTimerModel(now.AddMinutes(-10), now.AddSeconds(30), "1", "") });
                eve.Set(Tunnel, Tunneled("forcetimer", "70", "set", ending));
                Assert.Contains(now.AddSeconds(30).ToString(CultureInfo.InvariantCulture), Ask(eve, Tunneled("forcetimer", "70", "get", ""), "get"));
                minuteTick.Invoke(b, new object[] { null, EventArgs.Empty });
                sw.updateValue("FALSE");
                Assert.NotNull(eve.WaitWrite(70, v => v == "0"));

                AssertSettingsPage(b, "Force_Timer_Plugin", "ForceTimerOnOff");
            }
        }

        [Fact]
        public void SunsetSunrise_switches_at_sunset_with_its_offset_and_shows_the_times()
        {
            // the plug-in asks the sun-times service on 127.0.0.1:80 (free inside the test's network namespace)
            using (SunTimeService.SunTimeService sun = new SunTimeService.SunTimeService())
            {
                sun.Start(80);
                var settings = new { plugin = "sunrisesunset", enableComponent = "true", enable = "None", longitude = "12.5", latitude = "41.9", before = "", after = "",
                    @switch = "91", scenarioOn = "None", scenarioOff = "None", sunriseTime = "92", sunsetTime = "93", sunriseOffset = "94", sunsetOffset = "95" };
                JObject blank = JObject.FromObject(settings);
                blank["longitude"] = "";
                blank["switch"] = "96";
                JObject unconfigured = Param(90, "text");
                unconfigured["customData"] = blank.ToString(Formatting.None);
                string project = Project(unconfigured, Param(97, "text", settings), Param(91, "switch"), Param(92, "text"), Param(93, "text"),
                    Param(94, "tuner"), Param(95, "tuner"), Param(96, "switch"));
                using (EveStandIn eve = StartProgram(project, null, new SunsetSunrise_Plugin.SunsetSunrise_Plugin()))
                {
                    Component b = PlugIn.globalComponentList.searchOriginalUID("SunsetSunrise_Base");
                    Assert.Equal("SunsetSunrise_Plugin", (string)JObject.Parse(b.getInfo())["description"]);
                    Assert.True(EveStandIn.WaitFor(() => sun.Requests > 0, 20000), "sun times never asked");

                    // an offset that puts today's sunset (HH:MM UTC, as the service gives it) at this minute
                    if (DateTime.Now.Second > 50) Thread.Sleep((61 - DateTime.Now.Second) * 1000);
                    DateTime sunrise, sunset;
                    SunTimeService.SunTimeService.SunTimes(DateTime.UtcNow.Date, 41.9, 12.5, out sunrise, out sunset);
                    DateTime now = DateTime.UtcNow;
                    int offset = (int)Math.Round((new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0) - new DateTime(sunset.Year, sunset.Month, sunset.Day, sunset.Hour, sunset.Minute, 0)).TotalMinutes);
                    eve.Set(95, offset.ToString(CultureInfo.InvariantCulture));

                    Assert.NotNull(eve.WaitWrite(91, v => v == "1"));
                    Assert.NotNull(eve.WaitWrite(93, v => v == DateTime.Now.ToString("HH:mm:00")));
                    // the component with no longitude is skipped, not the ones after it
                    AssertNoWrite(eve, 96);
                }
            }
        }

        [Fact]
        public void WeekCalendar_settings_page()
        {
            string project = Project(Param(80, "text", new { plugin = "WeekCalendar", change = "81", weekData = new string('1', 168) }), Param(81, "switch"));
            using (EveStandIn eve = StartProgram(project, null, new WeekCalendar_Plugin.WeekCalendar_Plugin()))
            {
                Component b = PlugIn.globalComponentList.searchOriginalUID("WeekCalendar_Base");
                AssertSettingsPage(b, "WeekCalendar_Plugin", "WeekCalendarOnOff");
            }
        }
    }
}
