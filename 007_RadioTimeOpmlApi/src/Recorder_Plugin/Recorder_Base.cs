/*
 * Records selected plant parameters into a SQLite database and serves the stored history as chart
 * JSON and as spreadsheet exports. start loads the plugin configuration and opens the database
 * connection. Later, startAfterComponentsReady builds a widgetFunction for each recorded
 * parameter, registers it under the parameter uid with addWidget, and starts a background writer
 * thread. That thread drains insertQueue, a concurrent queue of widgetFunction.record items, and
 * writes each one as a row into a table named after the record's uid. getData and the export paths
 * look the widgets up again with getWidget and read those tables, either as raw rows or through
 * the widget's aggregation methods.
 */
using GarvoTix;
using Logic.Components.EVE;
using Recorder;
using System;
using System.IO;
using System.Data;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;
using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Reflection;
using System.Globalization;
using System.Linq;

namespace Recorder_Plugin
{
    /// <summary>
    /// The host calls the overridden members. The db connection opened in start must exist before
    /// startAfterComponentsReady, queueInsert or any read path uses it.
    /// </summary>
    public class Recorder_Base : Logic.Components.EVE.EVESuperBase
    {
        /// <summary>
        /// Calls the base initialiser first and then overwrites the identity fields, so the values
        /// set here win over any the base assigns.
        /// </summary>
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "Recorder_Base"; 
            company = "JALROVEX";
            originalUID = "Recorder_Base";
        }

        public int parameterID = -1;
        public bool firstRequest = true;

        /// <summary>
        /// Built-in configuration JSON handed to loadPluginConfig by start and getInfo. Its
        /// pluginStatus key is the field updateInfo reads to switch recording on or off.
        /// </summary>
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"Recorder_Plugin\",\"pluginStatus\":\"enabled\"}";


        /// <summary>
        /// Holds each widgetFunction built by startAfterComponentsReady. That method clears the
        /// list first, so a second call does not keep entries from the first.
        /// </summary>
        public List<widgetFunction> widgets = new List<widgetFunction>();

        /// <summary>
        /// Shared by the writer thread and the query paths. It stays null if opening fails in
        /// start.
        /// </summary>
        public SQLite.SQLiteAsyncConnection db;

        /// <summary>
        /// The producer side is public so widgets can enqueue from any thread. queueInsert is the
        /// consumer shown here, so rows are written by a single loop in dequeue order.
        /// </summary>
        public ConcurrentQueue<widgetFunction.record> insertQueue = new ConcurrentQueue<widgetFunction.record>();

        /// <summary>
        /// Set once in start, either from redirectDatabase.txt or to plugindb.sqlite in the config
        /// folder.
        /// </summary>
        private String sqliteDbFile;

        /// <summary>
        /// Checked by queueInsert before each pass. It is volatile so a change made on another
        /// thread is seen by the writer loop.
        /// </summary>
        private volatile bool _shouldStop = false;

        public Mutex recording = new Mutex();

        /// <summary>
        /// Resolves the folders, loads the configuration and opens the database. It returns 0 even
        /// when opening the connection fails, because that exception is only printed.
        /// </summary>
        public override int start()
        {
            base.basePath = GarvoTix.PlugIn.exeFolder(); // Gets the application folder
            configFileFolder = Path.Combine(basePath, "plugins", "Recorder", "config");

            

            // The stored plugin configuration, with defaultConfig passed along, is parsed into
            // plugin.pluginConfig. Its pluginStatus is later kept in step with the RecorderOnOff
            // component.
            plugin.pluginConfig = JsonConvert.DeserializeObject<GarvoTix.PlugIn.PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));


            // Creating the folder here gives later saves by updateInfo, and a default
            // plugindb.sqlite, a place to go.
            if (!Directory.Exists(configFileFolder)) Directory.CreateDirectory(configFileFolder);

            // On Linux, the utils/csv path under the plugin folder is given owner and group id 33.
            // A failure is printed and start carries on.
            if (LogicServer.utils.IsLinux)
            {
                try
                {
                    Mono.Unix.Native.Syscall.chown(Path.Combine(basePath, "plugins", "Recorder", "utils", "csv"), 33, 33);
                }
                catch
                {
                    Console.WriteLine("Chmod on CSV failed");
                }
            }


            // A non-empty redirectDatabase.txt replaces the default database location, and its
            // whole text is used as the path. An empty file, or no file, falls back to
            // plugindb.sqlite in the config folder.
            string csvFilePath = Path.Combine(configFileFolder, "redirectDatabase.txt");

            if(File.Exists(csvFilePath))
            {
                string path = File.ReadAllText(csvFilePath);
                if (path!="")
                {
                    Console.WriteLine("Database path: " + path);
                    sqliteDbFile = path;
                }
                else
                {
                    sqliteDbFile = Path.Combine(configFileFolder, "plugindb.sqlite");
                }
            }
            else
            {
                sqliteDbFile = Path.Combine(configFileFolder, "plugindb.sqlite");
            }            

            try
            {
                // The second argument, false, is sqlite-net's storeDateTimeAsTicks, so DateTime
                // values are stored as text. The strftime('%s', date) filters in getData rely on
                // dates being text that SQLite can parse.
                db = new SQLite.SQLiteAsyncConnection(sqliteDbFile, false);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }


            return 0;
        }

        /// <summary>
        /// Reacts only to the RecorderOnOff component. Compared case-insensitively, "true" sets
        /// pluginStatus to "enabled" and "false" sets it to "disabled"; any other value leaves the
        /// status unchanged. The configuration is re-serialised and routed through updateInfo, so
        /// the change is saved exactly like one made from the web page.
        /// </summary>
        public override void updateComponentFromLogic(Component c)
        {
            if (c.uid == "RecorderOnOff")
            {
                if (c.value.ToString().ToLower() == "true") plugin.pluginConfig.pluginStatus = "enabled";
                if (c.value.ToString().ToLower() == "false") plugin.pluginConfig.pluginStatus = "disabled";
                updateInfo(JsonConvert.SerializeObject(plugin.pluginConfig));
            }
        }


        /// <summary>
        /// Replaces the in-memory configuration with the given JSON, pushes its status onto the
        /// RecorderOnOff component, writes the JSON to the config folder and returns an empty
        /// string.
        /// </summary>
        public override string updateInfo(string json)
        {
            // Turns backslash-quote pairs into plain quotes before parsing, so JSON that arrives
            // escaped a second time still deserialises.
            json = json.Replace(@"\""", "\"");
            plugin.pluginConfig = JsonConvert.DeserializeObject<GarvoTix.PlugIn.PluginConfig>(json);

            // Only the exact value "disabled" counts as off; any other status sets the switch to
            // true. The switch is updated only when its current value differs, so nothing is sent
            // when it already matches.
            if (plugin.pluginConfig.pluginStatus == "disabled")
            {
                Component c1 = GarvoTix.PlugIn.globalComponentList.searchUID("RecorderOnOff");
                if (c1.value.ToString().ToLower() == "true") c1.updateValue("false");
            }
            else
            {
                Component c1 = GarvoTix.PlugIn.globalComponentList.searchUID("RecorderOnOff");
                if (c1.value.ToString().ToLower() == "false") c1.updateValue("true");
            }

            // The text saved is the unescaped input JSON, not a re-serialised pluginConfig, so
            // keys that PluginConfig does not know are kept in the file.
            GarvoTix.PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);
            return "";
        }

        /// <summary>
        /// Returns the saved configuration text from the config folder rather than serialising
        /// pluginConfig, passing defaultConfig as start does.
        /// </summary>
        public override string getInfo()
        {
            return GarvoTix.PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }

        /// <summary>
        /// Accepts any component.
        /// </summary>
        private Boolean isMyComponent(Component c)
        {
            return true;
        }

        /// <summary>
        /// Builds the widget list from three sources, then starts the writer thread. First, each
        /// component belonging to the "Recorder" plugin has customData whose "componentstorecord"
        /// is itself a JSON string of entries with a UId. Each entry becomes a widget sharing that
        /// component's trigger settings. Second, each component tagged "Record value" is registered
        /// according to its tags and type. Third, each component whose "datarecording" parameter is
        /// "true" is registered. Failures are printed per entry, so one bad entry does not stop the
        /// others.
        /// </summary>
        public override void startAfterComponentsReady()
        {
            widgets.Clear();

            List<Component> components;

            components= GarvoTix.PlugIn.globalComponentList.findComponentsForSpecificPlugin("Recorder");


            // Creates the table for the record type. The per-parameter rows go to tables named
            // after each uid, which queueInsert and getData address by name.
            db.CreateTableAsync<widgetFunction.record>();

            foreach (Component c in components)
            {                
                string customData = c.customData;
                try
                {
                    // Parsed without a target type, so items["..."] on a missing key yields null
                    // instead of throwing. An empty customData parses to null and the component is
                    // skipped.
                    dynamic items = JsonConvert.DeserializeObject(customData);
                    if (items != null)
                    {
                        // The nested value is a string containing JSON, hence the second parse.
                        // Each element is one parameter to record with the same trigger settings.
                        dynamic acomponents = JsonConvert.DeserializeObject((string)items["componentstorecord"]);
                        foreach (var recordEntry in acomponents)
                        {
                            try
                            {
                                widgetFunction widf = new widgetFunction();
                                widf.baseObject = this;
                                widf.mainComponent = (EVEInfo)c;

                                string temp = (string)recordEntry.UId;
                                // "None" leaves the recorded parameter unset. Otherwise UId is
                                // read as an integer parameter id, and a non-numeric value throws
                                // into the per-entry catch.
                                if (temp != "None") widf.componentToRecord = (EVEParameter)searchByParameterId(Convert.ToInt32(temp));

                                string componentEvent_ = (string)items["componentEvent"];

                                widf.every = (string)items["every"];
                                try
                                {
                                    // A missing or unparsable everyChange leaves the widget's own
                                    // default in place.
                                    widf.everyChange = Convert.ToBoolean((string)items["everyChange"]);
                                }
                                catch { }
                                // An empty string switches the percent trigger off with -1, and a
                                // value that does not parse leaves the default in place. For
                                // example, "5" gives 5.0 and "" gives -1.
                                string percentChange = (string)items["percentChange"];
                                if (percentChange != "")
                                {
                                    double result;
                                    if (double.TryParse((string)items["percentChange"], out result))
                                    {
                                        widf.percentChange = result;
                                    }
                                }
                                else
                                {
                                    widf.percentChange = -1;
                                }

                                // Follows the same rule as percentChange: "" gives -1, a number
                                // sets the threshold, and anything else keeps the default.
                                if ((string)items["absoluteChange"] != "")
                                {
                                    double result;
                                    if (double.TryParse((string)items["absoluteChange"], out result))
                                    {
                                        widf.absoluteChange = result;
                                    }
                                }
                                else
                                {
                                    widf.absoluteChange = -1;
                                }

                                // The event parameter is optional; "None" keeps whatever the
                                // widgetFunction starts with.
                                if (componentEvent_ != "None") widf.componentEvent = (EVEParameter)searchByParameterId(Convert.ToInt32(componentEvent_));

                                widf.dataType = "Measure Value";

                                // The recorded parameter's own customData decides the type. An
                                // "incremental" value of "true", in any case, makes it
                                // "Incremental". A missing key is treated as "false", and
                                // everything else stays "Measure Value".
                                dynamic parameterParameters = JsonConvert.DeserializeObject<dynamic>(widf.componentToRecord.customData);
                                if (parameterParameters != null)
                                {
                                    string isInc = (string)parameterParameters["incremental"];
                                    if (isInc==null) isInc = "false";
                                    if (isInc.ToLower() == "true")
                                    {
                                        widf.dataType = "Incremental";
                                    }
                                    else
                                    {
                                        widf.dataType = "Measure Value";
                                    }
                                }

                                // configure is called only after all the fields above are filled
                                // in. Registration and the list entry come after it.
                                widf.configure();

                                try
                                {
                                    // addWidget keys the widget by the recorded parameter's uid,
                                    // which getData and the exports later pass to getWidget. If
                                    // addWidget throws, the widget is also left out of widgets.
                                    addWidget(widf.componentToRecord.uid, widf);
                                    widgets.Add(widf);
                                }
                                catch(Exception ee)
                                {
                                    Console.WriteLine(ee.Message);
                                }
                            }
                            catch(Exception ee)
                            {
                                Console.WriteLine(ee.Message);
                            }
                        }
                    }
                }
                catch (Exception ee)
                {
                    Console.WriteLine(ee.Message);
                    EVEdebug(ee.Message, this);
                    EVEdebug(ee.StackTrace, this);
                }
            }

            try
            {
                // For tag-driven widgets, the component is both the trigger and the recorded
                // value. One widgetFunction instance serves all four checks below. A component
                // matching several checks is therefore configured and registered again with each
                // match's dataType, and an addWidget failure is only printed.
                List<Component> a1 = GarvoTix.PlugIn.globalComponentList.searchByTag("Record value");
                foreach (Component c in a1)
                {
                    EVEParameter parameter = (EVEParameter)c;

                    widgetFunction widf = new widgetFunction();
                    widf.baseObject = this;
                    widf.mainComponent = null;
                    widf.componentEvent = (EVEParameter)c;                    
                    widf.componentToRecord = (EVEParameter)c;

                    // Light and power sensors record raw measurements; energy counters record
                    // increments.
                    if(c.isTagPresent("Light sensor"))
                    {
                        widf.dataType = "Measure Value";
                        widf.configure();

                        try
                        {
                            addWidget(widf.componentToRecord.uid, widf);
                            widgets.Add(widf);
                        }
                        catch (Exception ee)
                        {
                            Console.WriteLine(ee.Message);
                        }
                    }

                    if (c.isTagPresent("Energy counter"))
                    {
                        widf.dataType = "Incremental";
                        widf.configure();

                        try
                        {
                            addWidget(widf.componentToRecord.uid, widf);
                            widgets.Add(widf);
                        }
                        catch (Exception ee)
                        {
                            Console.WriteLine(ee.Message);
                        }
                    }

                    if (c.isTagPresent("Power sensor"))
                    {
                        widf.dataType = "Measure Value";
                        widf.configure();

                        try
                        {
                            addWidget(widf.componentToRecord.uid, widf);
                            widgets.Add(widf);
                        }
                        catch (Exception ee)
                        {
                            Console.WriteLine(ee.Message);
                        }
                    }

                    // A numberBox parameter is recorded as a measurement. getData and
                    // createExcelExport later treat numberBox widgets as switches with on-time
                    // aggregation.
                    if(parameter.EVEComponentType== EVEComponentTypes.numberBox)
                    {
                        widf.dataType = "Measure Value";

                        widf.configure();

                        try
                        {
                            addWidget(widf.componentToRecord.uid, widf);
                            widgets.Add(widf);
                        }
                        catch (Exception ee)
                        {
                            Console.WriteLine(ee.Message);
                        }
                    }
                }

                // These are components opted in through their "datarecording" parameter. Here
                // "incremental" must be exactly lowercase "true", unlike the case-insensitive
                // check for plugin-configured widgets above.
                List<Component> a2 = GarvoTix.PlugIn.globalComponentList.searchByParameterValue("datarecording", "true");
                foreach (Component c in a2)
                {
                    widgetFunction widf = new widgetFunction();
                    widf.baseObject = this;
                    widf.mainComponent = null;
                    widf.componentEvent = (EVEParameter)c;                    
                    widf.componentToRecord = (EVEParameter)c;
                    widf.dataType = "Measure Value";

                    // If customData is empty, the parse gives null and the widget stays "Measure
                    // Value".
                    dynamic parameterParameters = JsonConvert.DeserializeObject<dynamic>(c.customData);
                    if (parameterParameters != null)
                    {
                        string isInc = (string)parameterParameters["incremental"];
                        if (isInc == "true")
                        {
                            widf.dataType = "Incremental";
                        }
                        else
                        {
                            widf.dataType = "Measure Value";
                        }
                    }

                    widf.configure();

                    try
                    {
                        addWidget(widf.componentToRecord.uid, widf);
                        widgets.Add(widf);
                    }
                    catch (Exception ee)
                    {
                        Console.WriteLine(ee.Message);
                    }
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
                EVEdebug(e.Message, this);
                EVEdebug(e.StackTrace, this);
            }

            // The writer thread starts only after every widget is registered. It is a background
            // thread, so it does not keep the process alive.
            Thread thr = new Thread(new ThreadStart(queueInsert));
            thr.IsBackground = true;
            thr.Start();


            // Signals the host only once all widgets are registered and the writer thread is
            // running.
            OnInitComplete();
        }



        /// <summary>
        /// Runs as the writer loop on the background thread. It empties the queue, sleeps 100 ms
        /// and checks again until _shouldStop is set. Each record becomes one row in the table
        /// named by its uid, with the date formatted as "yyyy-MM-dd HH:mm:ss" and the value in
        /// val_double. Each insert is waited on before the next dequeue, so rows are written one at
        /// a time in queue order.
        /// </summary>
        public void queueInsert()
        {
            Console.WriteLine("Recorder thread started");

            while (!_shouldStop)
            {
                while (insertQueue.Count>0)
                {
                    // Prints progress only when the backlog is an exact multiple of 1000. For
                    // example, 3000 pending prints and 2999 does not, and a backlog below 1000
                    // never prints.
                    if((insertQueue.Count% 1000)==0)
                    {
                        Console.WriteLine("Recording to do: " + insertQueue.Count);
                    }
                    try
                    {
                        widgetFunction.record toInsert;
                        // A failed dequeue just returns to the Count check.
                        if(!insertQueue.TryDequeue(out toInsert))
                        {
                            continue;
                        }

                        if (toInsert != null)
                        {
                            
                                // The uid is quoted in as the table name, while the date and value
                                // are bound as parameters. The text date format is one that
                                // strftime in getData reads back into seconds.
                                string insertQuery = "insert into '" + toInsert.uid + "'  (date,val_double) values (?,?)";
                                var task = db.ExecuteAsync(insertQuery, toInsert.date.ToString("yyyy-MM-dd HH:mm:ss"), toInsert.val_double);
                                // An exception from the insert, for instance when no table exists
                                // for that uid, lands in the empty catch below, and the dequeued
                                // record is not retried.
                                task.Wait();
                            
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }

                // The pause happens only once the queue is empty, so a large backlog drains
                // without delay.
                Thread.Sleep(100);
            }

            
        }

        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo()
        {
            NumberDecimalSeparator = ".",
            NumberGroupSeparator = ","
        };

        /// <summary>
        /// Serves two request shapes from one string. If it parses as a JSON array whose first
        /// element has action "export", each later element names a parameter and its range, and the
        /// rows go into export.xlsx in the config folder. After that, or when that parse fails, the
        /// string is unescaped and split on '|' as uid|from|to|viewMode|viewScale. It then returns
        /// a JSON object with info, title and a stats array for charting, or {"stats":[]} when no
        /// widget matches or anything fails.
        /// </summary>
        public override string getData(string parameters)
        {
            try
            {                
                dynamic json_parameters = JsonConvert.DeserializeObject<dynamic>(parameters);
                
                // For a pipe string or any non-array text, the parse or this lookup throws. The
                // empty catch below then moves on to the chart request.
                if (json_parameters[0].action == "export" )
                {
                    SmartXLS.WorkBook workbook = new SmartXLS.WorkBook();

                    // Element 0 carries only the action, so parameters start at index 1. Parameter
                    // n fills column (n-1)*2 for time and (n-1)*2+1 for value: the first uses
                    // columns 0 and 1, the second 2 and 3.
                    int counterParams = 1;
                    while (counterParams < json_parameters.Count)
                    {
                        dynamic exportParam = json_parameters[counterParams];
                        string uid = exportParam.param;
                        EVEParameter c = (EVEParameter)GarvoTix.PlugIn.globalComponentList.searchUID(uid);
                        // The "Time" header is written even when the uid is unknown, so that
                        // column pair then holds only this header.
                        workbook.setText(0, (counterParams-1) * 2, "Time");
                        if (c != null)
                        {
                            
                            // The value header is the part after the first '|' in the title, when
                            // there is one. "Kitchen|Power" gives "Power", and "Power" stays
                            // "Power".
                            string[] aa = c.title.Split(new char[] { '|' });
                            string nameextend = aa.Length > 1 ? aa[1] : aa[0];
                            workbook.setText(0, (counterParams - 1) * 2 + 1, nameextend);

                            widgetFunction widget = null;
                            widget = (widgetFunction)getWidget(c.uid);

                            if (widget != null)
                            {   
                                // from and to arrive as JSON values that the dynamic object
                                // converts to DateTime.
                                DateTime dt = exportParam.from;
                                DateTime dt2 = exportParam.to;

                                string viewMode = exportParam.viewmode;

                                // Moving the end one day later makes the to-day inclusive. A to at
                                // midnight becomes midnight of the next day, so that whole day's
                                // rows fall inside BETWEEN.
                                dt2 = dt2.AddDays(1);

                                string customData = c.customData;

                                // Missing or unparsable customData leaves this empty, which counts
                                // as a measurement below.
                                string isIncremental = "";
                                try
                                {
                                    dynamic parameterParameters = JsonConvert.DeserializeObject<dynamic>(customData);
                                    if (parameterParameters != null)
                                    {
                                        isIncremental = (string)parameterParameters["incremental"];
                                    }
                                    if (isIncremental == null) isIncremental = "";
                                }
                                catch (Exception ee)
                                {

                                }

                                                                
                                widgetFunction widget2 = null;
                                widget2 = (widgetFunction)getWidget(c.uid);
                                // Raw rows are exported unless incremental is "true" (any case),
                                // and always for the view mode "data"; a parameter with no
                                // incremental key is a measurement, as in the chart path below.
                                if (isIncremental.ToUpper() != "TRUE" || viewMode == "data")
                                {
                                    // Measurement
                                    string sqlCommand ="SELECT * from '" + widget2.componentToRecord.uid + "' WHERE   strftime('%s', date) BETWEEN strftime('%s', ?) AND strftime('%s', ?)    order by date asc";
                                    // strftime('%s', ...) turns both the stored date and the bound
                                    // limits into Unix seconds. The range is therefore compared
                                    // numerically, and BETWEEN includes both ends.
                                    var query = db.QueryAsync<widgetFunction.record>(sqlCommand, widgetFunction.DateTimeSQLite(dt), widgetFunction.DateTimeSQLite(dt2));

                                    // .Result blocks this call until the query has finished.
                                    var queryResult = query.Result;
                                    for (int row = 0; row < queryResult.Count; row++)
                                    {
                                        // Row 0 holds the headers, so result i lands in row i+1.
                                        workbook.setText(row + 1, (counterParams - 1) * 2, queryResult[row].date.ToString());
                                        workbook.setNumber(row + 1, (counterParams - 1) * 2 + 1, queryResult[row].val_double);
                                    }
                                }
                                else
                                {
                                    // Incremental parameters in other view modes export
                                    // aggregates. "Day" writes hourly val_double values, "Month"
                                    // daily diff values, and "Year" the diff values read for the
                                    // year starting on 1 January of the from year. A view mode
                                    // without a case writes nothing for that parameter.
                                    switch (viewMode)
                                    {
                                        case "Day":

                                            List<object> result1p = null;
                                            try
                                            {
                                                result1p = widget2.readCounterBetweenTwoDatesResultInHours(dt, dt2);
                                            }
                                            catch
                                            {

                                            }
                                            for (int row = 0; row < result1p.Count; row++)
                                            {
                                                dynamic value = result1p[row];
                                                workbook.setText(row + 1, (counterParams - 1) * 2, value.date.ToString());
                                                workbook.setNumber(row + 1, (counterParams - 1) * 2 + 1, value.val_double);
                                            }

                                            break;
                                        case "Month":

                                            List<object> result2p = null;
                                            try
                                            {
                                                result2p = widget2.readCounterBetweenTwoDatesResultInDays(dt, dt2);
                                            }
                                            catch
                                            {

                                            }
                                            for (int row = 0; row < result2p.Count; row++)
                                            {
                                                dynamic value = result2p[row];
                                                workbook.setText(row + 1, (counterParams - 1) * 2, value.date.ToString());
                                                workbook.setNumber(row + 1, (counterParams - 1) * 2 + 1, value.diff);
                                            }

                                            break;
                                        case "Year":

                                            List<object> result3p = null;
                                            try
                                            {
                                                // Only the year of from is used here; the to date
                                                // and from's month and day play no part.
                                                DateTime start_date = new DateTime(dt.Year, 1, 1);
                                                result3p = widget2.readOneYearFromDateCounter(start_date);
                                            }
                                            catch
                                            {

                                            }
                                            for (int row = 0; row < result3p.Count; row++)
                                            {
                                                dynamic value = result3p[row];
                                                workbook.setText(row + 1, (counterParams - 1) * 2, value.date.ToString());
                                                workbook.setNumber(row + 1, (counterParams - 1) * 2 + 1, value.diff);
                                            }

                                            break;
                                    }
                                }
                            }

                        }
                        counterParams++;
                    }

                    // The file name is fixed, so each export replaces the previous export.xlsx. It
                    // is written only when the loop above finished without an exception.
                    string path2 = Path.Combine(configFileFolder, "export.xlsx");
                    workbook.writeXLSX(path2);
                }

            }
            catch
            {

            }
            

            // The chart request has the form uid|from|to|viewMode|viewScale after URL unescaping,
            // for example "p12|<from>|<to>|Month|1". Too few parts throw into the catch, which
            // returns empty stats.
            string[] parts = Uri.UnescapeDataString(parameters).Split(new char[] { '|' });
            string uid_ = parts[0];
            try
            {
                widgetFunction widget = null;
                // A uid without a registered widget gets {"stats":[]} from the else branch below.
                widget = (widgetFunction)getWidget(uid_);

                if (widget != null)
                {
                    
                    
                    string uidp = widget.componentToRecord.uid;
                    // DateTime.Parse follows the current culture, so from and to must be written
                    // in a form that culture reads.
                    DateTime dt = DateTime.Parse(parts[1]);
                    DateTime dt2 = DateTime.Parse(parts[2]);
                    string viewMode = parts[3]; // Day, Month, Year, data (measurement)
                    string viewScale = parts[4]; // Value multiplier

                    // As in the export path, the to-day becomes inclusive by moving the end one
                    // day later.
                    dt2 = dt2.AddDays(1);

                    Component recordedComponent = null;

                    recordedComponent = PlugIn.globalComponentList.searchUID(uidp);
                    EVEParameter recordedParameter = (EVEParameter)recordedComponent;

                    string customData = recordedParameter.customData;

                    String isIncremental="";

                    try
                    {
                        dynamic parameterParameters = JsonConvert.DeserializeObject<dynamic>(customData);
                        if (parameterParameters != null)
                        {
                            isIncremental = (string)parameterParameters["incremental"];
                        }
                        if (isIncremental == null) isIncremental = "";
                    }
                    catch(Exception ee)
                    {

                    }

                    // Check EVEParameter type  
                    widgetFunction widget3 = null;
                    widget3 = (widgetFunction)getWidget(recordedComponent.uid);


                    // numberBox widgets are treated as switches. "Month" returns one entry per day
                    // and "Year" one per month, both with on-time diff values. "data", "Day" and
                    // any mode without a case leave the switch and use the raw-row query below.
                    if (widget3.componentToRecord.EVEComponentType == EVEComponentTypes.numberBox)
                    {
                        // Counter (Load switch)


                        switch (viewMode)
                        {
                            case "data":
                            case "Day":
                                break;

                            case "Month":

                                // If the aggregate read throws, getData returns null rather than
                                // an empty stats object.
                                List<object> result2 = null;
                                try
                                {
                                    result2 = widget3.readSwitchBetweenTwoDatesResultInDaysWithOnTime(dt, dt2);
                                }
                                catch (Exception ee)
                                {
                                    return null;
                                }

                                StringBuilder aStringBuilderTypeM = new StringBuilder("");
                                // Aggregated entries use the same uid, value and change_time shape
                                // as raw rows. Their value comes from diff, and viewScale is not
                                // applied.
                                aStringBuilderTypeM.Append("{\"info\":\"" + widget.componentToRecord.parameterName + "\",");
                                aStringBuilderTypeM.Append("\"title\":\"" + widget.componentToRecord.title + "\",");
                                aStringBuilderTypeM.Append("\"stats\":[");

                                Boolean bFirstTypeM = true;
                                foreach (dynamic value in result2)
                                {
                                    if (bFirstTypeM)
                                        bFirstTypeM = false; // This is the first time in the loop.
                                    else
                                        aStringBuilderTypeM.Append(",");

                                    // InvariantCulture keeps a dot as the decimal separator, so
                                    // 1.5 is sent as "1.5" even on a machine whose culture uses a
                                    // comma.
                                    string result1AsString = value.diff.ToString(CultureInfo.InvariantCulture);

                                    // change_time is day first, with two-digit day and month, a
                                    // four-digit year and 24-hour time; every branch uses the same
                                    // pattern.
                                    string val = String.Format("{0:dd/MM/yyyy HH:mm:ss}", value.date);
                                    aStringBuilderTypeM.Append("{\"uid\":\"" + widget3.componentToRecord.uid + "\",\"value\":\"" + result1AsString + "\",\"change_time\":\"" + val + "\"}");
                                }

                                aStringBuilderTypeM.Append("]}");

                                return aStringBuilderTypeM.ToString();


                            case "Year":

                                List<object> result3 = null;
                                try
                                {
                                    // A switch's Year view is read month by month over the
                                    // requested range, not from 1 January as for counters.
                                    result3 = widget3.readSwitchBetweenTwoDatesResultInMonthsWithOnTime(dt, dt2);
                                }
                                catch (Exception ee)
                                {
                                    return null;
                                }

                                StringBuilder aStringBuilderTypeY = new StringBuilder("");
                                aStringBuilderTypeY.Append("{\"info\":\"" + widget.componentToRecord.parameterName + "\",");
                                aStringBuilderTypeY.Append("\"title\":\"" + widget.componentToRecord.title + "\",");
                                aStringBuilderTypeY.Append("\"stats\":[");

                                Boolean bFirstTypeY = true;
                                foreach (dynamic value in result3)
                                {
                                    if (bFirstTypeY)
                                        bFirstTypeY = false; // This is the first time in the loop.
                                    else
                                        aStringBuilderTypeY.Append(",");

                                    string result1AsString = value.diff.ToString(CultureInfo.InvariantCulture);

                                    string val = String.Format("{0:dd/MM/yyyy HH:mm:ss}", value.date);
                                    aStringBuilderTypeY.Append("{\"uid\":\"" + widget3.componentToRecord.uid + "\",\"value\":\"" + result1AsString + "\",\"change_time\":\"" + val + "\"}");
                                }

                                aStringBuilderTypeY.Append("]}");

                                return aStringBuilderTypeY.ToString();

                        }
                    }
                    else
                    {
                        // Measurement or counter
                        if (isIncremental.ToUpper() == "TRUE")
                        {

                            // For counters, "Day" returns hourly diffs, "Month" daily diffs, and
                            // "Year" the diffs read for the year starting 1 January of the from
                            // year. "data" and modes without a case go on to the raw rows.
                            // Non-incremental parameters never enter this switch and always get
                            // raw rows.
                            switch (viewMode)
                            {
                                case "data":
                                    break;

                                case "Day":

                                    List<object> result1 = null;
                                    try
                                    {
                                        // A failed read returns null, as in the switch branch.
                                        result1 = widget3.readCounterBetweenTwoDatesResultInHours(dt, dt2);
                                    }
                                    catch (Exception ee)
                                    {
                                        return null;
                                    }

                                    StringBuilder aStringBuilderTypeD = new StringBuilder("");
                                    aStringBuilderTypeD.Append("{\"info\":\"" + widget.componentToRecord.parameterName + "\",");
                                    aStringBuilderTypeD.Append("\"title\":\"" + widget.componentToRecord.title + "\",");
                                    aStringBuilderTypeD.Append("\"stats\":[");

                                    Boolean bFirstTypeD = true;
                                    foreach (dynamic value in result1)
                                    {
                                        if (bFirstTypeD)
                                            bFirstTypeD = false; // This is the first time in the loop.
                                        else
                                            aStringBuilderTypeD.Append(",");

                                        string result1AsString = value.diff.ToString(CultureInfo.InvariantCulture);

                                        string val = String.Format("{0:dd/MM/yyyy HH:mm:ss}", value.date);
                                        aStringBuilderTypeD.Append("{\"uid\":\"" + widget3.componentToRecord.uid + "\",\"value\":\"" + result1AsString + "\",\"change_time\":\"" + val + "\"}");
                                    }

                                    aStringBuilderTypeD.Append("]}");

                                    return aStringBuilderTypeD.ToString();

                                case "Month":

                                    List<object> result2 = null;
                                    try
                                    {
                                        result2 = widget3.readCounterBetweenTwoDatesResultInDays(dt, dt2);
                                    }
                                    catch (Exception ee)
                                    {
                                        return null;
                                    }

                                    StringBuilder aStringBuilderTypeM = new StringBuilder("");
                                    aStringBuilderTypeM.Append("{\"info\":\"" + widget.componentToRecord.parameterName + "\",");
                                    aStringBuilderTypeM.Append("\"title\":\"" + widget.componentToRecord.title + "\",");
                                    aStringBuilderTypeM.Append("\"stats\":[");

                                    Boolean bFirstTypeM = true;
                                    foreach (dynamic value in result2)
                                    {
                                        if (bFirstTypeM)
                                            bFirstTypeM = false; // This is the first time in the loop.
                                        else
                                            aStringBuilderTypeM.Append(",");

                                        string result1AsString = value.diff.ToString(CultureInfo.InvariantCulture);

                                        string val = String.Format("{0:dd/MM/yyyy HH:mm:ss}", value.date);
                                        aStringBuilderTypeM.Append("{\"uid\":\"" + widget3.componentToRecord.uid + "\",\"value\":\"" + result1AsString + "\",\"change_time\":\"" + val + "\"}");
                                    }

                                    aStringBuilderTypeM.Append("]}");

                                    return aStringBuilderTypeM.ToString();


                                case "Year":

                                    List<object> result3 = null;
                                    try
                                    {
                                        // The to date is ignored here; only from's year picks the
                                        // twelve-month window read by the widget.
                                        DateTime start_date = new DateTime(dt.Year, 1, 1);
                                        result3 = widget3.readOneYearFromDateCounter(start_date);
                                    }
                                    catch (Exception ee)
                                    {
                                        return null;
                                    }

                                    StringBuilder aStringBuilderTypeY = new StringBuilder("");
                                    aStringBuilderTypeY.Append("{\"info\":\"" + widget.componentToRecord.parameterName + "\",");
                                    aStringBuilderTypeY.Append("\"title\":\"" + widget.componentToRecord.title + "\",");
                                    aStringBuilderTypeY.Append("\"stats\":[");

                                    Boolean bFirstTypeY = true;
                                    foreach (dynamic value in result3)
                                    {
                                        if (bFirstTypeY)
                                            bFirstTypeY = false; // This is the first time in the loop.
                                        else
                                            aStringBuilderTypeY.Append(",");

                                        string result1AsString = value.diff.ToString(CultureInfo.InvariantCulture);

                                        string val = String.Format("{0:dd/MM/yyyy HH:mm:ss}", value.date);
                                        aStringBuilderTypeY.Append("{\"uid\":\"" + widget3.componentToRecord.uid + "\",\"value\":\"" + result1AsString + "\",\"change_time\":\"" + val + "\"}");
                                    }

                                    aStringBuilderTypeY.Append("]}");

                                    return aStringBuilderTypeY.ToString();

                            }
                        }
                    }

                    // Stats
                    string sqlCommand = "SELECT * from '" + widget3.componentToRecord.uid + "' WHERE   strftime('%s', date) BETWEEN strftime('%s', ?) AND strftime('%s', ?)    order by date asc";
                    // Raw rows for the range serve measurements, the "data" mode and any mode
                    // without a case above. The result is read synchronously below.
                    var query = db.QueryAsync<widgetFunction.record>(sqlCommand, widgetFunction.DateTimeSQLite(dt), widgetFunction.DateTimeSQLite(dt2));


                    StringBuilder aStringBuilderTypeData = new StringBuilder("");
                    aStringBuilderTypeData.Append("{\"info\":\"" + widget.componentToRecord.parameterName + "\",");
                    aStringBuilderTypeData.Append("\"title\":\"" + widget.componentToRecord.title + "\",");
                    aStringBuilderTypeData.Append("\"stats\":[");

                    Boolean bFirstTypeData = true;

                    var queryResult = query.Result;
                    foreach (var record in queryResult)
                    {
                        // viewScale is converted with the current culture on each row and
                        // multiplies every value. On a culture with a dot separator, 12.5 with
                        // "0.001" gives 0.0125. A viewScale that does not convert throws into the
                        // catch, and the reply is empty stats.
                        double valueCorrected = record.val_double * Convert.ToDouble(viewScale);

                        string result1AsString = valueCorrected.ToString(CultureInfo.InvariantCulture);

                        string val = String.Format("{0:dd/MM/yyyy HH:mm:ss}", record.date);

                        // For counters, raw rows whose value is 0 are left out. The first-entry
                        // flag is cleared only when a row is actually written, so no leading comma
                        // appears.
                        if (isIncremental.ToUpper() == "TRUE")
                        {
                            // Remove 0
                            if(record.val_double!=0)
                            {
                                if (bFirstTypeData)
                                    bFirstTypeData = false; // This is the first time in the loop.
                                else
                                    aStringBuilderTypeData.Append(",");

                                aStringBuilderTypeData.Append("{\"uid\":\"" + record.uid + "\",\"value\":\"" + result1AsString + "\",\"change_time\":\"" + val + "\"}");
                            }
                        }
                        else
                        {
                            if (bFirstTypeData)
                                bFirstTypeData = false; // This is the first time in the loop.
                            else
                                aStringBuilderTypeData.Append(",");

                            aStringBuilderTypeData.Append("{\"uid\":\"" + record.uid + "\",\"value\":\"" + result1AsString + "\",\"change_time\":\"" + val + "\"}");
                        }
                    }
                    aStringBuilderTypeData.Append("]}");

                    return aStringBuilderTypeData.ToString();

                }
                else
                {
                    // With no widget for the uid, the reply is an empty stats array without info
                    // or title.
                    StringBuilder aStringBuilderTypeData = new StringBuilder("");
                    aStringBuilderTypeData.Append("{\"stats\":[");
                    aStringBuilderTypeData.Append("]}");

                    return aStringBuilderTypeData.ToString();
                }
            }
            catch
            {
                // Any exception in the chart path, including a short or malformed parameter
                // string, ends here with the same empty stats reply.
                Console.WriteLine("Component not present in recorder " + uid_);

                StringBuilder aStringBuilderTypeData = new StringBuilder("");
                aStringBuilderTypeData.Append("{\"stats\":[");
                aStringBuilderTypeData.Append("]}");

                return aStringBuilderTypeData.ToString();
            }
        }

        /// <summary>
        /// Handles the "export" command by filling export.xls from the template and writing it
        /// straight to the HTTP stream as a download. Other commands do nothing beyond the log line
        /// printed first.
        /// </summary>
        public override void webPageCommandReply(string command, string parameters, BinaryWriter stream)
        {
            Console.WriteLine("Exporting...");
            if(command=="export")
            {
                // Split the string to get from and to
                string[] allParams = Uri.UnescapeDataString(parameters).Split(new char[] { '&' });
                // The third '&'-separated field holds name=value, and its value is from|to|ids.
                // For example, "a&b&p=dd/MM/yyyy|dd/MM/yyyy|id1,id2" gives two dates and the uid
                // list id1,id2. An exception from this parsing goes to the caller.
                string[] paramValues = allParams[2].Split(new char[] { '=' });
                string[] actualParams = paramValues[1].Split(new char[] { '|' });

                // Convert from string to datetime
                DateTime from = DateTime.ParseExact(actualParams[0], "dd/MM/yyyy", CultureInfo.InvariantCulture);
                // ParseExact with "dd/MM/yyyy" and InvariantCulture requires day-first dates with
                // two-digit day and month, whatever the machine culture.
                DateTime to = DateTime.ParseExact(actualParams[1], "dd/MM/yyyy", CultureInfo.InvariantCulture);
                List<string> components = new List<string>();

                // Convert ids to componnent list
                components = new List<string>((actualParams[2].Split(new char[] { ',' })));
                
                // The dates and the raw uid list are printed before the spreadsheet is built.
                Console.WriteLine("From: " + from);
                Console.WriteLine("To: " + to);
                Console.WriteLine("Components : " + actualParams[2]);

                // Writes export.xls into the application folder. The reply below reads that same
                // file, so the two paths must stay in step.
                createExcelExport(from, to, components);

                // This name is used both to find the file and, in the Content-Disposition header,
                // as the download name offered to the browser.
                String fileName = "export.xls";

                try
                {
                    String assemblyPath = GarvoTix.PlugIn.exeFolder();
                    String path1 = Path.Combine(assemblyPath, fileName);


                    MemoryStream ms = new MemoryStream();
                    string oput = "";
                    // Reading the whole file first gives the exact Content-Length, so the header
                    // matches the bytes sent. A missing file throws into the empty catch, and
                    // nothing is written to the stream.
                    byte[] file_bytes = File.ReadAllBytes(path1);
                    // Builds a raw HTTP/1.0 response whose header lines end in '\n'. The empty
                    // line after Connection ends the header block, and the file bytes follow it.
                    oput += "HTTP/1.0 200 OK\n";
                    oput += "Server: cx1193719-b\n";
                    oput += "Vary:Accept-Encoding\n";
                    oput += "X-Powered-By:EVE Logic\n";
                    oput += "Content-Type:application/octet-stream; charset=utf-8\n";
                    oput += "Content-Length:" + file_bytes.Length.ToString() + "\n";
                    oput += "Content-Disposition: attachment;filename=\"export.xls\"\n";
                    oput += "Connection: close\n";
                    oput += "\n";

                    // The header text is turned into bytes so it can go out on the same
                    // BinaryWriter as the file.
                    byte[] bMsg = Encoding.UTF8.GetBytes(oput);
                    

                    // Response to the web page with the binaries
                    stream.Write(bMsg);
                    stream.Write(file_bytes);
                    // Flushing the underlying stream pushes out both the header and the body.
                    // Connection: close tells the client that the body ends when the connection
                    // closes.
                    stream.BaseStream.Flush();
                }
                catch
                {
                    
                }
            }
        }

        /// <summary>
        /// Fills the "Sheet1" sheet of energyTemplate.xls. Row 6 gets a label for each month from
        /// startDate, and each component gets a row from row 8 on, with the parameter name in
        /// column 0 and values from column 1. The result is saved as export.xls in the application
        /// folder. Each failure is printed, and an error with one component does not stop the
        /// others.
        /// </summary>
        private void createExcelExport(DateTime startDate, DateTime stopDate, List<string> componentsToExport)
        {
            SmartXLS.WorkBook workbook = new SmartXLS.WorkBook();
            
            try
            {
                string dir1 = GarvoTix.PlugIn.exeFolder();
                string path = Path.Combine(dir1, "export.xls");
                string path2 = Path.Combine(dir1, "energyTemplate.xls");

                //reading spreadsheet file
                using (FileStream fstream = File.Open(path2, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The template is opened read-only with FileShare.ReadWrite, so it can be read
                    // while another process holds it open.
                    workbook.read(fstream);
                }
                workbook.Sheet = workbook.findSheetByName("Sheet1");
                
                DateTime currentMonth = startDate;
                int counterRow = 1;

                // Writes one month-year label per column, from column 1, while the month date is
                // before stopDate. A start on the 1st of month 3 and a stop on the 1st of month 6
                // of the same year give "3-Y", "4-Y" and "5-Y" in columns 1 to 3.
                while (currentMonth.CompareTo(stopDate) < 0)
                {
                    workbook.setText(6, counterRow, currentMonth.Month.ToString() + "-" + currentMonth.Year.ToString());
                    currentMonth = currentMonth.AddMonths(1);
                    counterRow += 1;
                }

                // Component rows start two rows below the month label row.
                int indexRowForWrite = 8;
                foreach (string s in componentsToExport)
                {
                    try
                    {
                        Console.WriteLine("Exporting:" + s);
                        // Uses the same uids as the web request. A missing widget makes the name
                        // write throw and then the value step, and both are only printed.
                        widgetFunction widget = (widgetFunction)getWidget(s);
                        

                        // Name
                        try
                        {
                            // indexRowForWrite moves on right after the name is written, so the
                            // values below go to indexRowForWrite - 1, the name's own row.
                            workbook.setText(indexRowForWrite, 0, widget.componentToRecord.parameterName);
                            indexRowForWrite += 1;                            
                        }
                        catch
                        {

                        }

                        // Values from start to stop
                        List<object> result2 = null;
                        try
                        {
                            // A switch gives one on-time value per month over the range. A counter
                            // gives the values read for the year from 1 January of the start year,
                            // whatever stopDate is.
                            if (widget.componentToRecord.EVEComponentType == EVEComponentTypes.numberBox)
                                result2 = widget.readSwitchBetweenTwoDatesResultInMonthsWithOnTime(startDate, stopDate);
                            else
                            {                               
                                DateTime start_date = new DateTime(startDate.Year, 1, 1);
                                result2 = widget.readOneYearFromDateCounter(start_date);
                            }

                            int counter = 1;
                            // counter runs from 1 to Count, and list entry k goes to column k, so
                            // the first value lands in column 1.
                            while (result2.Count >= counter)
                            {
                                // diff is converted with Convert.ToString, which follows the
                                // current culture, and is written as text rather than as a number.
                                string value = Convert.ToString(((dynamic)result2[counter - 1]).diff);
                                workbook.setText(indexRowForWrite - 1, counter, value);
                                counter += 1;
                            }
                        }
                        catch (Exception e4)
                        {
                            Console.WriteLine(e4.Message);
                        }


                    }
                    catch(Exception e3)
                    {
                        Console.WriteLine(e3.Message);
                    }
                }


                try
                {
                    // The template file is not touched. The output goes to export.xls, and a
                    // failed write is only printed, so webPageCommandReply then sends whichever
                    // export.xls is already on disk.
                    workbook.write(path);
                }
                catch (System.Exception e5)
                {
                    Console.WriteLine(e5.Message);
                }
            }
            catch (Exception e2)
            {
                Console.WriteLine(e2.Message);
            }       
        }
    }
}
