/*
 * Plugin component that finds its config folder and loads a JSON plugin configuration in start.
 * Once all components are ready, it opens a local SQLite database and builds one widgetFunction
 * for each component assigned to the "RealTimeChart" plugin, using that component's customData
 * JSON. The enabled/disabled status is kept in step two ways: the logic component
 * "RealTimeChartOnOff" rewrites the config through updateInfo, and updateInfo called from the HMI
 * sets that component to match before saving. start must run first, because it sets
 * configFileFolder and sqliteDbFile, which the later steps read.
 */
using GarvoTix;
using System;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;
using Logic.Components.EVE;
using System.ComponentModel.Composition;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows;
using System.Reflection;
using System.Globalization;
using static Logic.Components.EVE.EVESuperBase;


namespace RealTimeChart_Plugin
{
    public class RealTimeChart_Base : EVESuperBase
    {
        /* Local database variables */
        public SqliteConnection sqliteConnection;
        /// <summary>
        /// Full path of plugindb.sqlite inside the config folder; only assigned in start, so
        /// getSqliteConnection depends on start having run.
        /// </summary>
        string sqliteDbFile;
        public int parameterID = -1;
        public bool firstRequest = true;
        /// <summary>
        /// Replaced as a whole on every updateInfo call and null until start deserializes it.
        /// </summary>
        private PluginConfig pluginConfig;
        /// <summary>
        /// Fallback JSON passed to loadPluginConfig by both start and getInfo; its status starts as
        /// "disabled".
        /// </summary>
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"RealTimeChart_Plugin\"," +
                                            "\"pluginStatus\":\"disabled\"" +
                                       "}";

        /// <summary>
        /// Holds one entry for each component whose customData parsed to a non-null object and
        /// whose configure call did not throw.
        /// </summary>
        public List<widgetFunction> widgets = new List<widgetFunction>();
        /// <summary>
        /// Makes startAfterComponentsReady run its body once, however many times the ready event
        /// fires.
        /// </summary>
        private bool alreadyStarted = false;
        /// <summary>
        /// Fixed separators so chart limits parse the same on every machine culture, e.g. "12.5"
        /// gives 12.5 even where the current culture uses a comma for decimals.
        /// </summary>
        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo
        {
            NumberDecimalSeparator = ".",
            NumberGroupSeparator = ","
        };
        public RealTimeChart_Base()
        {  }
        /// <summary>
        /// Calls the base first, then overwrites the identity fields it may have set.
        /// </summary>
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();

            name = "RealTimeChart_Base";
            company = "JALROVEX";
            originalUID = "RealTimeChart_Base";
        }

        #region Logic component functions

        /// <summary>
        /// Only resolves paths and loads the config; nothing is opened here. The database is opened
        /// later in startAfterComponentsReady. Returns 0.
        /// </summary>
        public override int start()
        {
            // Define where the logic is, to find supplementary file later on
            basePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

            // Define where the config file .ljsonin is
            configFileFolder = System.IO.Path.Combine(basePath, "plugins", "RealTimeChart", "config");

            //If we take the /* Polling */ method of updating the configuration by the HMI, new configuraion will be loaded from this file
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

            //Check if ljson folder exists
            if (!System.IO.Directory.Exists(configFileFolder))
                System.IO.Directory.CreateDirectory(configFileFolder);

            //Get the database
            sqliteDbFile = System.IO.Path.Combine(configFileFolder, "plugindb.sqlite");

            return 0;
        }
        /// <summary>
        /// Repeated ready events do nothing more than log, because startAfterComponentsReady
        /// returns early once alreadyStarted is set.
        /// </summary>
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            EVEdebug("RealTimeChart plugin Started", this);

            /* We are using the EVEcomponentsReady event, to trigger loading our data */
            startAfterComponentsReady();

            //If we take the /* Event driven */ method of updating the configuration by Logic
            if (pluginConfig != null)
                EVEdebug("Configuration loaded", this);
            else
                EVEdebug("Configuration not found", this);
        }

        /// <summary>
        /// Reacts only to uid "RealTimeChartOnOff" and compares its value case-insensitively. A
        /// value other than true or false leaves the status unchanged, but the config is still
        /// saved. pluginConfig must already be loaded by start.
        /// </summary>
        public override void updateComponentFromLogic(GarvoTix.Component c)
        {
            // If the update comes from Logic, we have to update the Plugin config
            if (c.uid == "RealTimeChartOnOff")
            {
                if (c.value.ToString().ToLower() == "true") { pluginConfig.pluginStatus = "enabled"; }
                if (c.value.ToString().ToLower() == "false") { pluginConfig.pluginStatus = "disabled"; }
                // Routing through updateInfo keeps saving and component sync in one place. Here
                // the component already holds the new value, so updateInfo does not write it back.
                updateInfo(JsonConvert.SerializeObject(pluginConfig));
            }
        }

        /*
             * Method 1 : Polling
             * This function is called by the HMI (If polling mode, the plugin does not receive updateComponentFromLogic)
             * When the HMI is doing a plugin_hmi_provider {"function":"getInfo"}, json argument empty
             * When the HMI is doing a plugin_hmi_provider {"function":"updateInfo"}, json argument full
             */
        public override string updateInfo(string json)
        {
            // Unescapes quotes so JSON that arrives escaped can be parsed, e.g.
            // {\"pluginStatus\":\"enabled\"} becomes {"pluginStatus":"enabled"}. The unescaped
            // text is also what gets saved below.
            json = json.Replace("\\\"", "\"");
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);

            //Update WindowStatus
            if (pluginConfig.pluginStatus == "disabled")
            {
                // The component is only updated when its value differs, so an unchanged status
                // does not trigger another update.
                Component RealTimeChartOnOff = PlugIn.globalComponentList.searchUID("RealTimeChartOnOff");
                if (RealTimeChartOnOff.value.ToString().ToLower() == "true")
                {
                    RealTimeChartOnOff.updateValue("false");
                }
            }
            else
            {
                // Any status other than exactly "disabled", including null or "Disabled", lands
                // here and switches the component on.
                Component RealTimeChartOnOff = PlugIn.globalComponentList.searchUID("RealTimeChartOnOff");
                if (RealTimeChartOnOff.value.ToString().ToLower() == "false")
                {
                    RealTimeChartOnOff.updateValue("true");
                }
            }

            // Saves the received text rather than re-serializing pluginConfig, so keys that
            // PluginConfig does not declare stay in the file.
            PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);
            // Callers get an empty string whatever was saved.
            return "";
        }
        /// <summary>
        /// Reads the file on disk rather than the in-memory pluginConfig, so it returns the last
        /// saved or default config.
        /// </summary>
        public override string getInfo()
        {
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }

        /// <summary>
        /// Accepts every component passed to it.
        /// </summary>
        bool isMyComponent(Component c)
        {
            return true;
        }
        public override void addedComponentFromLogic(Component c)
        {
            //Not used
        }

        /// <summary>
        /// Open (and create if needed) the plugin db and make sure the components_stats table exists
        /// </summary>
        /// <returns> sqlite connection</returns>
        public SqliteConnection getSqliteConnection()
        {
            // Each call opens a new connection that the caller then owns. null is returned when
            // creating or opening fails, so callers must handle null.
            SqliteConnection sqliteConnection = null;
            if (!File.Exists(sqliteDbFile))
            {
                try
                {
                    SqliteConnection.CreateFile(sqliteDbFile);
                    // busy_timeout makes SQLite wait up to 3000 ms on a locked database before
                    // failing a statement.
                    sqliteConnection = new SqliteConnection("URI=file:" + sqliteDbFile + ",version=3,busy_timeout=3000");
                    sqliteConnection.Open();

                    // Build the table that will include the uids for the components and the metric collected: string states, booleans, analog values, ...
                    string sql = "create table if not exists  components_stats (uid VARCHAR(30) PRIMARY KEY, "
                                                                        + "RealTimeChart INTEGER(10) default 0, "
                                                                        + "timer RealTimeChart(15) default 0)";
                    IDbCommand cmd = sqliteConnection.CreateCommand();
                    cmd.CommandText = sql;
                    // The table statement uses "if not exists", so running it against an existing
                    // database leaves the table and its rows untouched.
                    int numCreated = cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    // Closes any half-opened connection so a failed setup does not leave the file
                    // held open.
                    if (sqliteConnection != null) sqliteConnection.Close();
                    sqliteConnection = null;
                    EVEdebug("error creating Sqlite database: " + e.Message, this);
                    Console.WriteLine(e.Message);
                }
            }
            else
            {
                try
                {
                    // Same connection string and table statement as the create branch; the only
                    // difference is that the file already exists.
                    sqliteConnection = new SqliteConnection("URI=file:" + sqliteDbFile + ",version=3,busy_timeout=3000");
                    sqliteConnection.Open();
                    string sql = "create table if not exists components_stats (uid VARCHAR(30) PRIMARY KEY, "
                                                                              + "RealTimeChart INTEGER(10) default 0, "
                                                                              + "timer RealTimeChart(15) default 0)";
                    IDbCommand cmd = sqliteConnection.CreateCommand();
                    cmd.CommandText = sql;
                    int numCreated = cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (sqliteConnection != null) sqliteConnection.Close();
                    sqliteConnection = null;
                    EVEdebug("error connecting to Sqlite database: " + e.Message, this);
                    Console.WriteLine(e.Message);
                }

            }
            return sqliteConnection;
        }
        #endregion
        #region Plugin Specific

        public override void startAfterComponentsReady()
        {
            // Set before any work, so even a run that fails partway is never repeated.
            if (alreadyStarted) return;
            alreadyStarted = true;

            //Open / Get Sqlite database connection
            sqliteConnection = getSqliteConnection();

            //List of Components matching this plugin
            List<Component> components = PlugIn.globalComponentList.findComponentsForSpecificPlugin("RealTimeChart");

            // Each component is handled inside its own try block, so one bad customData is logged
            // and the loop moves on to the next component.
            foreach (Component c in components)
            {
                string customData = c.customData;
                try
                {
                    
                    // A customData that deserializes to null is skipped without creating a widget.
                    dynamic stuff = JsonConvert.DeserializeObject(customData);

                    if (stuff != null)
                    {
                        widgetFunction alarmManagement = new widgetFunction();
                        alarmManagement.baseObject = this;
                        alarmManagement.mainComponent = (EVEInfo)c;                                     // MainComponent

                        // Every setting is read as a string; a missing key yields null.
                        string recoderParameter = (string)stuff.data1;
                        string mainRealTimeChart = (string)stuff.mainRealTimeChart;
                        string dateSelector = (string)stuff.dateSelector;
                        alarmManagement.options1 = (string)stuff.options1;
                        string day = (string)stuff.day;
                        string month = (string)stuff.month;
                        string week = (string)stuff.week;
                        string year = (string)stuff.year;
                        string selector = (string)stuff.selector;
                        string refreshButton = (string)stuff.refreshButton;

                        try
                        {
                            // Both limits must parse for a fixed scale. With max "100" and min
                            // "0.5" the chart uses 100.0 and 0.5. If either value is missing or
                            // malformed, the catch resets both to 0.0 and enables auto scale, even
                            // if max had already parsed.
                            alarmManagement.maxChart = double.Parse((string)stuff.max, DecimalSeparatorFormat);
                            alarmManagement.minChart = double.Parse((string)stuff.min, DecimalSeparatorFormat);

                            alarmManagement.autoScale = false;
                        }
                        catch
                        {
                            alarmManagement.autoScale = true;
                            alarmManagement.maxChart = 0.0;
                            alarmManagement.minChart = 0.0;
                        }

                        alarmManagement.daytimeslice = (string)stuff.daytimeslice;

                        alarmManagement.scale = (string)stuff.scale;
                        alarmManagement.dayytext = (string)stuff.dayytext;
                        alarmManagement.monthytext = (string)stuff.monthytext;
                        alarmManagement.weekytext = (string)stuff.weekytext;
                        alarmManagement.yearytext = (string)stuff.yearytext;
                        alarmManagement.dayscale = (string)stuff.dayscale;
                        alarmManagement.monthscale = (string)stuff.monthscale;
                        alarmManagement.weekscale = (string)stuff.weekscale;
                        alarmManagement.yearscale = (string)stuff.yearscale;
                        // Only the exact text "Yes" turns the axis on; "yes" gives false.
                        alarmManagement.axis = (string)stuff.axis == "Yes";

                        string type1 = (string)stuff.RealTimeChartMode1;
                        string color = (string)stuff.colorData;
                        // Drops the first character and keeps the next six, e.g. "#FF8800" gives
                        // "FF8800" and "#FF8800CC" also gives "FF8800". A value shorter than seven
                        // characters throws, and the component gets no widget.
                        alarmManagement.colorData = color.Substring(1, 6);
                        color = (string)stuff.colorText;
                        alarmManagement.colorText = color.Substring(1, 6);
                        color = (string)stuff.colorGrid;
                        alarmManagement.colorGrid = color.Substring(1, 6);
                        color = (string)stuff.colorAxis;
                        alarmManagement.colorAxis = color.Substring(1, 6);

                        string updateTime = (string)stuff.updateTime;

                        // "None" leaves a link unset. Other values are parameter ids, so
                        // non-numeric text throws, while a missing key is null and Convert.ToInt32
                        // turns it into 0.
                        if (mainRealTimeChart != "None") alarmManagement.mainChart = (EVEInfo)base.searchByParameterId(Convert.ToInt32(mainRealTimeChart));
                        if (recoderParameter != "None") alarmManagement.recoderParameter1 = base.searchByParameterId(Convert.ToInt32(recoderParameter));
                        // The setting is a suffix added to the type name to form a uid, e.g. day
                        // "12" looks up "EVESwitchRelease12". A found component of another type
                        // makes the cast throw.
                        if (day != "None") alarmManagement.day = (EVESwitchRelease)PlugIn.globalComponentList.searchUID("EVESwitchRelease" + day);
                        if (month != "None") alarmManagement.month = (EVESwitchRelease)PlugIn.globalComponentList.searchUID("EVESwitchRelease" + month);
                        if (week != "None") alarmManagement.week = (EVESwitchRelease)PlugIn.globalComponentList.searchUID("EVESwitchRelease" + week);
                        if (year != "None") alarmManagement.year = (EVESwitchRelease)PlugIn.globalComponentList.searchUID("EVESwitchRelease" + year);
                        if (selector != "None") alarmManagement.selector = (EVETuner)PlugIn.globalComponentList.searchUID("EVETuner" + selector);
                        if (dateSelector != "None") alarmManagement.selectorInfo = (EVEInfo)PlugIn.globalComponentList.searchUID("EVEInfo" + dateSelector);
                        if (refreshButton != "None") alarmManagement.refreshButton = (EVESwitchRelease)PlugIn.globalComponentList.searchUID("EVESwitchRelease" + refreshButton);

                        // A missing value converts to 0; text above 32767 overflows and the
                        // component is skipped.
                        alarmManagement.updateTime = Convert.ToInt16(updateTime);
                        alarmManagement.type1 = type1;

                        // Runs after every field is set. If it throws, the widget is not added to
                        // the list.
                        alarmManagement.configure();
                        // ADD alarmManagement to the Management List
                        widgets.Add(alarmManagement);
                    }

                }
                catch (Exception e)
                {
                    // The log line carries no detail; the exception message only goes to the
                    // console.
                    base.EVEdebug("Error checking input parameters");
                    Console.WriteLine(e.Message);
                }
            }

            // Inform the EVESuperBase that plugin is ready
            OnInitComplete();
        }
        #endregion

        #region // - - - - - - - - - -  SUPPLEMENTARY DEVELOPMENT AREA  - - - - - - - - - - 

        /// <summary>
        /// Public fields named after the keys of defaultConfig, filled by Json.NET. Keys it does
        /// not declare are ignored on load and lost when updateComponentFromLogic re-serializes it.
        /// </summary>
        class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
        }
        #endregion
    }
}
