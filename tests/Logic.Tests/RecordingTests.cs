using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using GarvoTix;
using Logic.Components.EVE;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Logic.Tests
{
    /// <summary>
    /// Recorder, Chart, ChartEnergy, Calculator, PowerMeter, ConsumptionMatrix and RelativeValue: each
    /// plug-in is set up as Main does (Init, Setup, initAfterConfigLoad) against EVE Base on the EVE
    /// stand-in, whose project carries the plug-ins' settings in the parameters' customData.
    /// </summary>
    [Collection("EVE")]
    public class RecordingTests
    {
        private static string EntryDir
        {
            get { return PlugIn.exeFolder(); }
        }

        private static JObject Param(int id, string type, object customData = null)
        {
            return new JObject
            {
                ["UId"] = id.ToString(),
                ["type"] = type,
                ["name"] = "Casa.P" + id,
                ["usertitle"] = "P" + id,
                ["customData"] = customData == null ? "" : JObject.FromObject(customData).ToString(Newtonsoft.Json.Formatting.None),
                ["tags"] = "",
                ["icons"] = new JArray()
            };
        }

        private static string Project(params JObject[] components)
        {
            JObject p = JObject.Parse(EveStandIn.DefaultProjectJson);
            p["Components"] = new JArray(components);
            return p.ToString();
        }

        /// <summary>
        /// The plug-ins' databases start empty in every run (their tables are per parameter: each
        /// test uses its own parameter ids).
        /// </summary>
        static RecordingTests()
        {
            foreach (string name in new[] { "Recorder", "RelativeValue" })
            {
                string db = Path.Combine(EntryDir, "plugins", name, "config", "plugindb.sqlite");
                if (File.Exists(db)) File.Delete(db);
            }
        }

        /// <summary>
        /// EVE Base on the stand-in, then the plug-ins as Main sets them up; EVE Base then reports
        /// the components ready to them.
        /// </summary>
        private static EveStandIn StartProgram(string project, params PlugIn[] plugins)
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

        private static T Base<T>(string originalUID) where T : EVESuperBase
        {
            T b = (T)PlugIn.globalComponentList.searchOriginalUID(originalUID);
            Assert.True(EveStandIn.WaitFor(() => b.initCompleted, 20000), originalUID + " did not complete");
            return b;
        }

        private static double Number(string text)
        {
            double d;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : double.NaN;
        }

        private static string[] StatValues(string json)
        {
            return JObject.Parse(json)["stats"].Select(s => (string)s["value"]).ToArray();
        }

        [Fact]
        public void Recorder_records_changes_and_answers_getdata_and_its_settings_page()
        {
            string project = Project(
                Param(20, "text", new { plugin = "Recorder", componentstorecord = "[{\"UId\":\"21\"}]", componentEvent = "None", every = "", everyChange = "true", percentChange = "", absoluteChange = "" }),
                Param(21, "text"),
                Param(22, "text", new { datarecording = "true" }));
            using (EveStandIn eve = StartProgram(project, new Recorder_Plugin.Recorder_Plugin()))
            {
                Recorder_Plugin.Recorder_Base rb = Base<Recorder_Plugin.Recorder_Base>("Recorder_Base");

                eve.Set(21, "12.5");
                Assert.True(EveStandIn.WaitFor(() => eve.Parameter(21).getValueAsString() == "12.5"));
                eve.Set(21, "13");
                eve.Set(22, "7");

                string today = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                Assert.True(EveStandIn.WaitFor(() => StatValues(rb.getData("EVEInfo21|" + today + "|" + today + "|data|1")).SequenceEqual(new[] { "12.5", "13" })), rb.getData("EVEInfo21|" + today + "|" + today + "|data|1"));
                // the "datarecording" parameter records itself; the scale multiplies the samples
                Assert.True(EveStandIn.WaitFor(() => StatValues(rb.getData("EVEInfo22|" + today + "|" + today + "|data|2")).SequenceEqual(new[] { "14" })));
                Assert.Equal("{\"stats\":[]}", rb.getData("EVEInfo99|" + today + "|" + today + "|data|1"));

                // settings page: pluginconfig saves and switches RecorderOnOff, the switch saves the status
                Component onOff = PlugIn.globalComponentList.searchUID("RecorderOnOff");
                rb.updateInfo("{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"Recorder_Plugin\",\"pluginStatus\":\"disabled\"}");
                Assert.Equal("false", onOff.value.ToString().ToLower());
                Assert.Equal("disabled", (string)JObject.Parse(rb.getInfo())["pluginStatus"]);
                onOff.updateValue("true");
                rb.updateComponentFromLogic(onOff);
                Assert.Equal("enabled", (string)JObject.Parse(rb.getInfo())["pluginStatus"]);
            }
        }

        [Fact]
        public void Recorder_counter_gives_the_rise_of_each_day_and_exports_the_year()
        {
            string project = Project(Param(23, "text", new { datarecording = "true", incremental = "true" }));
            using (EveStandIn eve = StartProgram(project, new Recorder_Plugin.Recorder_Plugin()))
            {
                Recorder_Plugin.Recorder_Base rb = Base<Recorder_Plugin.Recorder_Base>("Recorder_Base");
                // counter samples: 100 the evening before, 110 and 125 on the 10th, 130 on the 11th
                foreach (var s in new[] { Tuple.Create("2024-03-09 22:00:00", 100.0), Tuple.Create("2024-03-10 08:00:00", 110.0), Tuple.Create("2024-03-10 20:00:00", 125.0), Tuple.Create("2024-03-11 09:00:00", 130.0) })
                    rb.insertQueue.Enqueue(new Recorder.widgetFunction.record { uid = "EVEInfo23", date = DateTime.Parse(s.Item1, CultureInfo.InvariantCulture), val_double = s.Item2 });

                // Month view of a counter: the rise of each day from the last sample before it
                Assert.True(EveStandIn.WaitFor(() => StatValues(rb.getData("EVEInfo23|2024-03-10|2024-03-12|Month|1")).SequenceEqual(new[] { "25", "5", "0" })), rb.getData("EVEInfo23|2024-03-10|2024-03-12|Month|1"));

                // export?id=Recorder_Base&..&x=from|to|uids: energyTemplate.xls filled with a row per parameter
                SmartXLS.WorkBook template = new SmartXLS.WorkBook();
                template.write(Path.Combine(EntryDir, "energyTemplate.xls"));
                MemoryStream response = new MemoryStream();
                rb.webPageCommandReply("export", "/export?id=Recorder_Base&v=1&x=01/03/2024|30/04/2024|EVEInfo23", new BinaryWriter(response));
                byte[] bytes = response.ToArray();
                string text = Encoding.UTF8.GetString(bytes);
                Assert.StartsWith("HTTP/1.0 200 OK", text);
                int body = text.IndexOf("\n\n") + 2;
                SmartXLS.WorkBook export = new SmartXLS.WorkBook();
                export.read(new MemoryStream(bytes, body, bytes.Length - body));
                Assert.Equal("3-2024", export.getText(6, 1));
                Assert.Equal("4-2024", export.getText(6, 2));
                Assert.Equal("Casa.P23", export.getText(8, 0));
                Assert.Equal("30", export.getText(8, 3)); // March of the exported year: 100 -> 130
            }
        }

        [Fact]
        public void Recorder_export_reads_the_counter_in_the_exported_year()
        {
            string project = Project(Param(28, "text", new { datarecording = "true", incremental = "true" }));
            using (EveStandIn eve = StartProgram(project, new Recorder_Plugin.Recorder_Plugin()))
            {
                Recorder_Plugin.Recorder_Base rb = Base<Recorder_Plugin.Recorder_Base>("Recorder_Base");
                // the counter rises 30 in November 2026 and 20 in December
                foreach (var s in new[] { Tuple.Create("2026-10-31 22:00:00", 100.0), Tuple.Create("2026-11-30 20:00:00", 130.0), Tuple.Create("2026-12-20 20:00:00", 150.0) })
                    rb.insertQueue.Enqueue(new Recorder.widgetFunction.record { uid = "EVEInfo28", date = DateTime.Parse(s.Item1, CultureInfo.InvariantCulture), val_double = s.Item2 });
                Recorder.widgetFunction recorded = (Recorder.widgetFunction)rb.getWidget("EVEInfo28");
                Assert.True(EveStandIn.WaitFor(() => recorded.readOneDayFromDate(new DateTime(2026, 12, 20), "Sensor").Count == 1));

                new SmartXLS.WorkBook().write(Path.Combine(EntryDir, "energyTemplate.xls"));
                MemoryStream response = new MemoryStream();
                rb.webPageCommandReply("export", "/export?id=Recorder_Base&v=1&x=01/01/2026|31/12/2026|EVEInfo28", new BinaryWriter(response));
                byte[] bytes = response.ToArray();
                int body = Encoding.UTF8.GetString(bytes).IndexOf("\n\n") + 2;
                SmartXLS.WorkBook export = new SmartXLS.WorkBook();
                export.read(new MemoryStream(bytes, body, bytes.Length - body));
                Assert.Equal("12-2026", export.getText(6, 12));
                Assert.Equal("30", export.getText(8, 11));
                Assert.Equal("20", export.getText(8, 12));
            }
        }

        [Fact]
        public void Recorder_export_of_a_measurement_gives_its_samples_in_the_day_view()
        {
            // no "incremental" key: a measurement, as the chart path reads it
            string project = Project(Param(33, "text", new { datarecording = "true" }));
            using (EveStandIn eve = StartProgram(project, new Recorder_Plugin.Recorder_Plugin()))
            {
                Recorder_Plugin.Recorder_Base rb = Base<Recorder_Plugin.Recorder_Base>("Recorder_Base");
                foreach (var s in new[] { Tuple.Create("2024-03-10 08:00:00", 12.5), Tuple.Create("2024-03-10 20:00:00", 13.0) })
                    rb.insertQueue.Enqueue(new Recorder.widgetFunction.record { uid = "EVEInfo33", date = DateTime.Parse(s.Item1, CultureInfo.InvariantCulture), val_double = s.Item2 });
                Assert.True(EveStandIn.WaitFor(() => StatValues(rb.getData("EVEInfo33|2024-03-10|2024-03-10|data|1")).Length == 2));

                rb.getData("[{\"action\":\"export\"},{\"param\":\"EVEInfo33\",\"from\":\"2024-03-10\",\"to\":\"2024-03-10\",\"viewmode\":\"Day\"}]");
                SmartXLS.WorkBook export = new SmartXLS.WorkBook();
                export.readXLSX(Path.Combine(rb.configFileFolder, "export.xlsx"));
                Assert.Equal(12.5, export.getNumber(1, 1));
                Assert.Equal(13.0, export.getNumber(2, 1));
            }
        }

        [Fact]
        public void smartXLS_gives_a_number_cell_as_its_whole_value_in_invariant_form()
        {
            string file = Path.Combine(Path.GetTempPath(), "smartXLS-" + Guid.NewGuid().ToString("N") + ".xls");
            SmartXLS.WorkBook book = new SmartXLS.WorkBook();
            book.setNumber(0, 0, 40000);
            book.setNumber(0, 1, 2.5);
            book.write(file);
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("it-IT");
                XLS.smartXLS xls = new XLS.smartXLS();
                xls.Open(file);
                Assert.Equal("40000", xls.getCellValueAsString(1, 1));
                Assert.Equal("2.5", xls.getCellValueAsString(2, 1));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                File.Delete(file);
            }
        }

        private static JObject ChartParam(int id, int recorded, string defaultView, string refreshButton, string sum = "None")
        {
            return Param(id, "text", new
            {
                plugin = "chart", data1 = recorded.ToString(), mainChart = "None", dateSelector = "None", view = "None", selector = "None",
                refreshButton = refreshButton, sum = sum, colorData = "#FF0000", colorText = "#FFFFFF", axis = "Yes", chartMode1 = "Line",
                updateTime = "0", daytimeslice = "3600", defaultView = defaultView, dayytext = "W", weekytext = "kWh/settimana", monthytext = "kWh/mese", yearytext = "kWh/anno"
            });
        }

        [Fact]
        public void Chart_draws_the_recorded_week_into_its_widget_on_refresh()
        {
            string project = Project(
                Param(999999, "text"),
                Param(24, "text", new { datarecording = "true" }),
                ChartParam(30, 24, "Week", "31"),
                Param(31, "pulse"));
            using (EveStandIn eve = StartProgram(project, new Recorder_Plugin.Recorder_Plugin(), new Chart_Plugin.Chart_Plugin()))
            {
                Base<Chart_Plugin.Chart_Base>("Chart_Base");
                Recorder.widgetFunction recorded = (Recorder.widgetFunction)Base<Recorder_Plugin.Recorder_Base>("Recorder_Base").getWidget("EVEInfo24");
                eve.Set(24, "20");
                Assert.True(EveStandIn.WaitFor(() => eve.Parameter(24).getValueAsString() == "20"));
                eve.Set(24, "22");
                Assert.True(EveStandIn.WaitFor(() => recorded.readOneDayFromDate(DateTime.Now, "Sensor").Count == 2));
                eve.Set(31, "1");
                // the week view: min, average and max of each day (today's max is 22)
                Assert.NotNull(eve.WaitWrite(30, v => v.Contains("\"charttype\":\"week\"") && v.Contains("\"y\":\"22\"")));
            }
        }

        [Fact]
        public void Chart_week_and_year_views_draw_their_own_axes()
        {
            string project = Project(
                Param(999999, "text"),
                Param(96, "text", new { datarecording = "true" }),
                Param(97, "text", new { datarecording = "true", incremental = "true" }),
                ChartParam(35, 96, "Week", "38"),
                ChartParam(36, 97, "Week", "38"),
                ChartParam(37, 96, "Year", "38"),
                Param(38, "pulse"));
            using (EveStandIn eve = StartProgram(project, new Recorder_Plugin.Recorder_Plugin(), new Chart_Plugin.Chart_Plugin()))
            {
                Base<Chart_Plugin.Chart_Base>("Chart_Base");
                eve.Set(38, "1");
                // week (measure and counter): the days under the week's title; year: the months
                Assert.NotNull(eve.WaitWrite(35, v => v.Contains("kWh/settimana") && v.Contains("\"DOM\"")));
                Assert.NotNull(eve.WaitWrite(36, v => v.Contains("kWh/settimana") && v.Contains("\"DOM\"")));
                Assert.NotNull(eve.WaitWrite(37, v => v.Contains("kWh/anno") && v.Contains("\"DIC\"")));
            }
        }

        [Fact]
        public void Chart_year_view_of_a_counter_draws_the_rise_of_each_month_under_the_months()
        {
            string project = Project(
                Param(999999, "text"),
                Param(98, "text", new { datarecording = "true", incremental = "true" }),
                ChartParam(39, 98, "Year", "29"),
                Param(29, "pulse"));
            using (EveStandIn eve = StartProgram(project, new Recorder_Plugin.Recorder_Plugin(), new Chart_Plugin.Chart_Plugin()))
            {
                Base<Chart_Plugin.Chart_Base>("Chart_Base");
                Recorder_Plugin.Recorder_Base rb = Base<Recorder_Plugin.Recorder_Base>("Recorder_Base");
                // this year's counter: 100 on 31 October, 130 on 30 November, 150 on 5 December
                int year = DateTime.Now.Year;
                foreach (var s in new[] { Tuple.Create(10, 31, 100.0), Tuple.Create(11, 30, 130.0), Tuple.Create(12, 5, 150.0) })
                    rb.insertQueue.Enqueue(new Recorder.widgetFunction.record { uid = "EVEInfo98", date = new DateTime(year, s.Item1, s.Item2, 20, 0, 0), val_double = s.Item3 });
                Recorder.widgetFunction recorded = (Recorder.widgetFunction)rb.getWidget("EVEInfo98");
                Assert.True(EveStandIn.WaitFor(() => recorded.readOneDayFromDate(new DateTime(year, 12, 5), "Sensor").Count == 1));
                eve.Set(29, "1");
                Assert.NotNull(eve.WaitWrite(39, v => v.Contains("kWh/anno") && v.Contains("\"NOV\"") && v.Contains("\"steps\": [\"30\"]") && v.Contains("\"steps\": [\"20\"]")));
            }
        }

        [Fact]
        public void Chart_week_and_month_of_a_counter_sum_the_rise_of_every_day()
        {
            string project = Project(
                Param(999999, "text"),
                Param(100, "text", new { datarecording = "true", incremental = "true" }),
                Param(101, "text", new { datarecording = "true", incremental = "true" }),
                ChartParam(102, 100, "Week", "106", "104"),
                ChartParam(103, 101, "Month", "106", "105"),
                Param(104, "text"),
                Param(105, "text"),
                Param(106, "pulse"));
            using (EveStandIn eve = StartProgram(project, new Recorder_Plugin.Recorder_Plugin(), new Chart_Plugin.Chart_Plugin()))
            {
                Base<Chart_Plugin.Chart_Base>("Chart_Base");
                Recorder_Plugin.Recorder_Base rb = Base<Recorder_Plugin.Recorder_Base>("Recorder_Base");
                // this week's counter: 100 before Monday, 150 on Sunday; this month's: 100 before
                // it, 110 on the 1st, 130 on the 2nd
                DateTime monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
                DateTime first = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                foreach (var s in new[] { Tuple.Create(100, monday.AddHours(-12), 100.0), Tuple.Create(100, monday.AddDays(6).AddHours(12), 150.0),
                    Tuple.Create(101, first.AddHours(-12), 100.0), Tuple.Create(101, first.AddHours(12), 110.0), Tuple.Create(101, first.AddHours(36), 130.0) })
                    rb.insertQueue.Enqueue(new Recorder.widgetFunction.record { uid = "EVEInfo" + s.Item1, date = s.Item2, val_double = s.Item3 });
                Recorder.widgetFunction month = (Recorder.widgetFunction)rb.getWidget("EVEInfo101");
                Assert.True(EveStandIn.WaitFor(() => month.readOneDayFromDate(first.AddDays(1), "Sensor").Count == 1));
                eve.Set(106, "1");
                Assert.NotNull(eve.WaitWrite(104, v => v == "50"));
                Assert.NotNull(eve.WaitWrite(105, v => v == "30"));
            }
        }

        [Fact]
        public void ChartEnergy_draws_production_immission_and_consumption_with_their_colours()
        {
            string project = Project(
                Param(999999, "text"),
                Param(25, "text", new { datarecording = "true", incremental = "true" }),
                Param(26, "text", new { datarecording = "true", incremental = "true" }),
                Param(27, "text", new { datarecording = "true", incremental = "true" }),
                ChartParam(30, 25, "Day", "None"),
                ChartParam(32, 26, "Day", "None"),
                ChartParam(34, 27, "Day", "None"),
                Param(40, "text", new
                {
                    plugin = "chartenergy", productioncolor = "#112233", immissioncolor = "#445566", consumptioncolor = "#778899",
                    production = "30", immission = "32", consumption = "34", destination = "41", mainChart = "None", selectorInfo = "None",
                    day = "42", week = "None", month = "None", year = "None", selector = "None"
                }),
                Param(41, "text"),
                Param(42, "pulse"));
            using (EveStandIn eve = StartProgram(project, new Recorder_Plugin.Recorder_Plugin(), new Chart_Plugin.Chart_Plugin(), new ChartEnergy_Plugin.ChartEnergy_Plugin()))
            {
                // drawn once at start, after the chart widgets exist
                Assert.NotNull(eve.WaitWrite(41, null, 20000));

                // without a selector the day view shows today's day of the year in 2015
                Recorder_Plugin.Recorder_Base rb = Base<Recorder_Plugin.Recorder_Base>("Recorder_Base");
                DateTime day = new DateTime(2015, 1, 1).AddDays(DateTime.Now.DayOfYear - 1);
                foreach (int id in new[] { 25, 26, 27 })
                {
                    rb.insertQueue.Enqueue(new Recorder.widgetFunction.record { uid = "EVEInfo" + id, date = day.AddSeconds(10), val_double = 100 });
                    rb.insertQueue.Enqueue(new Recorder.widgetFunction.record { uid = "EVEInfo" + id, date = day.AddHours(23).AddMinutes(59), val_double = 124 });
                }
                Recorder.widgetFunction consumption = (Recorder.widgetFunction)rb.getWidget("EVEInfo27");
                Assert.True(EveStandIn.WaitFor(() => consumption.readOneDayFromDate(day, "Sensor").Count == 2));

                eve.Set(42, "1");
                eve.Set(42, "0");
                Assert.NotNull(eve.WaitWrite(41, v => v.Contains("112233E0") && v.Contains("445566E0") && v.Contains("778899E0")));
            }
        }

        /// <summary>
        /// ChartEnergy over three recorded counters (production b, immission b+1, consumption
        /// b+2) drawn into 41; 42 and 43 the day and week pulses, 44 the day of the year in 2015.
        /// </summary>
        private static string EnergyProject(int b)
        {
            return Project(
                Param(999999, "text"),
                Param(b, "text", new { datarecording = "true", incremental = "true" }),
                Param(b + 1, "text", new { datarecording = "true", incremental = "true" }),
                Param(b + 2, "text", new { datarecording = "true", incremental = "true" }),
                ChartParam(30, b, "Day", "None"),
                ChartParam(32, b + 1, "Day", "None"),
                ChartParam(34, b + 2, "Day", "None"),
                Param(40, "text", new
                {
                    plugin = "chartenergy", productioncolor = "#112233", immissioncolor = "#445566", consumptioncolor = "#778899",
                    production = "30", immission = "32", consumption = "34", destination = "41", mainChart = "None", selectorInfo = "None",
                    day = "42", week = "43", month = "None", year = "None", selector = "44"
                }),
                Param(41, "text"),
                Param(42, "pulse"),
                Param(43, "pulse"),
                Param(44, "tuner"));
        }

        [Fact]
        public void ChartEnergy_immission_bars_show_the_immission()
        {
            using (EveStandIn eve = StartProgram(EnergyProject(90), new Recorder_Plugin.Recorder_Plugin(), new Chart_Plugin.Chart_Plugin(), new ChartEnergy_Plugin.ChartEnergy_Plugin()))
            {
                Assert.NotNull(eve.WaitWrite(41, null, 20000));
                // 5 January 2015, hour by hour: production rises 2 an hour, immission 1
                Recorder_Plugin.Recorder_Base rb = Base<Recorder_Plugin.Recorder_Base>("Recorder_Base");
                DateTime day = new DateTime(2015, 1, 5);
                for (int h = 0; h < 24; h++)
                {
                    rb.insertQueue.Enqueue(new Recorder.widgetFunction.record { uid = "EVEInfo90", date = day.AddHours(h), val_double = 100 + 2 * h });
                    rb.insertQueue.Enqueue(new Recorder.widgetFunction.record { uid = "EVEInfo91", date = day.AddHours(h), val_double = 100 + h });
                }
                Recorder.widgetFunction immission = (Recorder.widgetFunction)rb.getWidget("EVEInfo91");
                Assert.True(EveStandIn.WaitFor(() => immission.readOneDayFromDate(day, "Sensor").Count == 24));

                eve.Set(44, "5");
                Assert.NotNull(eve.WaitWrite(41, v => v.Contains("\"steps\": [\"2\"], \"rgba\":[\"112233E0\"]") && v.Contains("\"steps\": [\"1\"], \"rgba\":[\"445566E0\"]")));
            }
        }

        [Fact]
        public void ChartEnergy_without_an_immission_chart_draws_production_and_consumption()
        {
            string project = Project(
                Param(999999, "text"),
                Param(110, "text", new { datarecording = "true", incremental = "true" }),
                Param(112, "text", new { datarecording = "true", incremental = "true" }),
                ChartParam(30, 110, "Day", "None"),
                ChartParam(34, 112, "Day", "None"),
                Param(40, "text", new
                {
                    plugin = "chartenergy", productioncolor = "#112233", immissioncolor = "#445566", consumptioncolor = "#778899",
                    production = "30", immission = "None", consumption = "34", destination = "41", mainChart = "None", selectorInfo = "None",
                    day = "42", week = "None", month = "None", year = "None", selector = "44"
                }),
                Param(41, "text"),
                Param(42, "pulse"),
                Param(44, "tuner"));
            using (EveStandIn eve = StartProgram(project, new Recorder_Plugin.Recorder_Plugin(), new Chart_Plugin.Chart_Plugin(), new ChartEnergy_Plugin.ChartEnergy_Plugin()))
            {
                Base<Chart_Plugin.Chart_Base>("Chart_Base");
                Base<ChartEnergy_Plugin.ChartEnergy_Base>("ChartEnergy_Base");
                // 5 January 2015, hour by hour: production rises 2 an hour, consumption 1
                Recorder_Plugin.Recorder_Base rb = Base<Recorder_Plugin.Recorder_Base>("Recorder_Base");
                DateTime day = new DateTime(2015, 1, 5);
                for (int h = 0; h < 24; h++)
                {
                    rb.insertQueue.Enqueue(new Recorder.widgetFunction.record { uid = "EVEInfo110", date = day.AddHours(h), val_double = 100 + 2 * h });
                    rb.insertQueue.Enqueue(new Recorder.widgetFunction.record { uid = "EVEInfo112", date = day.AddHours(h), val_double = 100 + h });
                }
                Recorder.widgetFunction consumption = (Recorder.widgetFunction)rb.getWidget("EVEInfo112");
                Assert.True(EveStandIn.WaitFor(() => consumption.readOneDayFromDate(day, "Sensor").Count == 24));

                eve.Set(44, "5");
                Assert.NotNull(eve.WaitWrite(41, v => v.Contains("\"steps\": [\"2\"], \"rgba\":[\"112233E0\"]") && v.Contains("778899E0")));
            }
        }

        [Fact]
        public void ChartEnergy_week_shows_the_rise_of_Sunday()
        {
            using (EveStandIn eve = StartProgram(EnergyProject(93), new Recorder_Plugin.Recorder_Plugin(), new Chart_Plugin.Chart_Plugin(), new ChartEnergy_Plugin.ChartEnergy_Plugin()))
            {
                Assert.NotNull(eve.WaitWrite(41, null, 20000));
                // the week of Monday 5 January 2015: production 100 before it, +10 a day, +54 on Sunday
                Recorder_Plugin.Recorder_Base rb = Base<Recorder_Plugin.Recorder_Base>("Recorder_Base");
                DateTime monday = new DateTime(2015, 1, 5);
                double[] readings = { 100, 110, 120, 130, 140, 150, 160, 214 };
                for (int d = 0; d < readings.Length; d++)
                    rb.insertQueue.Enqueue(new Recorder.widgetFunction.record { uid = "EVEInfo93", date = monday.AddDays(d - 1).AddHours(12), val_double = readings[d] });
                Recorder.widgetFunction production = (Recorder.widgetFunction)rb.getWidget("EVEInfo93");
                Assert.True(EveStandIn.WaitFor(() => production.readOneDayFromDate(monday.AddDays(6), "Sensor").Count == 1));

                eve.Set(44, "5");
                eve.Set(43, "1");
                eve.Set(43, "0");
                Assert.NotNull(eve.WaitWrite(41, v => v.Contains("\"steps\": [\"54\"], \"rgba\":[\"112233E0\"]")));
            }
        }

        [Fact]
        public void Calculator_writes_the_formula_on_a_change_and_on_a_recorder_record()
        {
            string project = Project(
                Param(50, "text"),
                Param(51, "text", new { datarecording = "true" }),
                Param(52, "text"),
                // no onrecordA key: A is read on its changes, B on the Recorder's records
                Param(53, "text", new { plugin = "Calculator", varA = "50", varB = "51", varC = "None", varD = "None", result = "52", Function = "a+b*2", onrecordB = "true" }));
            using (EveStandIn eve = StartProgram(project, new Recorder_Plugin.Recorder_Plugin(), new Calculator_Plugin.Calculator_Plugin()))
            {
                Base<Calculator_Plugin.Calculator_Base>("Calculator_Base");
                eve.Set(50, "1.5");
                Assert.True(EveStandIn.WaitFor(() => eve.Parameter(50).getValueAsString() == "1.5"));
                eve.Set(51, "2");
                Assert.NotNull(eve.WaitWrite(52, v => Number(v) == 5.5));
                eve.Set(50, "2.5");
                Assert.NotNull(eve.WaitWrite(52, v => Number(v) == 6.5));
            }
        }

        [Fact]
        public void PowerMeter_flags_the_threshold_and_sends_the_energy_of_the_month()
        {
            // the Recorder already holds this month's first energy reading: 1000
            string db = Path.Combine(EntryDir, "plugins", "Recorder", "config", "plugindb.sqlite");
            Directory.CreateDirectory(Path.GetDirectoryName(db));
            DateTime monthStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            using (SQLite.SQLiteConnection c = new SQLite.SQLiteConnection(db, false))
            {
                c.Execute("create table if not exists 'EVEInfo73' (date DATETIME, val_double DOUBLE)");
                c.Execute("insert into 'EVEInfo73' (date,val_double) values (?,?)", Recorder.widgetFunction.DateTimeSQLite(monthStart.AddSeconds(30)), 1000.0);
            }
            string project = Project(
                Param(70, "text", new { plugin = "PowerMeter", enableComponent = "true", activepower = "71", powermaxthreshold = "1000", customizablemaxthreshold = "None", thresholdovertaken = "72", activeenergy = "73" }),
                Param(71, "text"),
                Param(72, "switch"),
                Param(73, "text", new { datarecording = "true", incremental = "true" }),
                Param(999998, "text"));
            using (EveStandIn eve = StartProgram(project, new Recorder_Plugin.Recorder_Plugin(), new PowerMeter_Plugin.PowerMeter_Plugin()))
            {
                Base<Recorder_Plugin.Recorder_Base>("Recorder_Base");
                Base<PowerMeter_Plugin.PowerMeter_Base>("PowerMeter_Base");
                eve.Set(71, "1500");
                Assert.NotNull(eve.WaitWrite(72, v => v == "1"));
                eve.Set(71, "900");
                Assert.NotNull(eve.WaitWrite(72, v => v == "0"));

                eve.Set(73, "1250");
                string energy = Convert.ToBase64String(Encoding.UTF8.GetBytes("250"));
                Assert.NotNull(eve.WaitWrite(999998, v => v.Contains("\"plugin\":\"powermeter\"") && v.Contains("\"value\":\"" + energy + "\"")));
            }
        }

        [Fact]
        public void ConsumptionMatrix_sums_the_lamps_on_and_raises_the_alarm_outside_the_band()
        {
            // Matrix.xls, sheet "Matrix", rows from index 3: group, delta, threshold, total, alarm,
            // then per circuit L1, L2, N1, N2: lamp switch, lamps, watts
            string matrix = Path.Combine(EntryDir, "plugins", "ConsumptionMatrix", "config", "Matrix.xls");
            Directory.CreateDirectory(Path.GetDirectoryName(matrix));
            NPOI.HSSF.UserModel.HSSFWorkbook book = new NPOI.HSSF.UserModel.HSSFWorkbook();
            NPOI.SS.UserModel.IRow row = book.CreateSheet("Matrix").CreateRow(3);
            string[] cells = { "", "Zona1", "", "10", "80", "81", "82", "83", "4", "18", "", "", "", "84", "2", "36" };
            for (int col = 0; col < cells.Length; col++)
                if (cells[col] != "") row.CreateCell(col).SetCellValue(cells[col]);
            using (FileStream f = File.Create(matrix))
                book.Write(f);
            try
            {
                string project = Project(Param(80, "text"), Param(81, "text"), Param(82, "switch"), Param(83, "switch"), Param(84, "switch"));
                using (EveStandIn eve = StartProgram(project, new ConsumptionMatrix_Plugin.ConsumptionMatrix_Plugin()))
                {
                    Base<ConsumptionMatrix_Plugin.ConsumptionMatrix_Base>("ConsumptionMatrix_Base");
                    eve.Set(80, "150");
                    Assert.NotNull(eve.WaitWrite(82, v => v == "1"));     // 0 W is outside 150 +/- 10
                    eve.Set(83, "on");
                    Assert.NotNull(eve.WaitWrite(81, v => Number(v) == 72));    // 4 x 18
                    eve.Set(84, "on");
                    Assert.NotNull(eve.WaitWrite(81, v => Number(v) == 144));   // + 2 x 36
                    Assert.NotNull(eve.WaitWrite(82, v => v == "0"));
                }
            }
            finally
            {
                File.Delete(matrix);
            }
        }

        [Fact]
        public void ConsumptionMatrix_completes_its_start_when_the_matrix_cannot_be_read()
        {
            string matrix = Path.Combine(EntryDir, "plugins", "ConsumptionMatrix", "config", "Matrix.xls");
            Directory.CreateDirectory(Path.GetDirectoryName(matrix));
            File.WriteAllText(matrix, "not a spreadsheet");
            try
            {
                using (EveStandIn eve = StartProgram(Project(Param(80, "text")), new ConsumptionMatrix_Plugin.ConsumptionMatrix_Plugin()))
                    Base<ConsumptionMatrix_Plugin.ConsumptionMatrix_Base>("ConsumptionMatrix_Base");
            }
            finally
            {
                File.Delete(matrix);
            }
        }

        [Fact]
        public void RelativeValue_on_a_fresh_database_publishes_the_rise_of_its_interval()
        {
            string project = Project(
                Param(60, "text"),
                Param(61, "text"),
                Param(62, "text", new { plugin = "relativevalue", sorgente = "60", year = "None", week = "None", month = "None", day = "None", customizedcounting = "61", custominterval = "1", updateonchange = "false" }));
            using (EveStandIn eve = StartProgram(project, new RelativeValue_Plugin.RelativeValue_Plugin()))
            {
                Base<RelativeValue_Plugin.RelativeValue_Base>("RelativeValue_Base");
                eve.Set(60, "100");
                Assert.NotNull(eve.WaitWrite(61, v => Number(v) == 0));
                eve.Set(60, "130");
                Assert.NotNull(eve.WaitWrite(61, v => Number(v) == 30));
            }
        }
    }
}
