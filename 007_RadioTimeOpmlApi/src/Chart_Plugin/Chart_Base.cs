/*
 * Builds chart widgets from the components assigned to the "chart" plugin and keeps a small JSON
 * configuration whose pluginStatus mirrors the "ChartOnOff" switch component. start() resolves the
 * config folder, loads the configuration and fixes the SQLite file path. EVEcomponentsReady waits
 * for the recorder plugin to finish initialising, and only then does startAfterComponentsReady
 * turn each component's customData into a configured widgetFunction before raising OnInitComplete.
 * updateComponentFromLogic and updateInfo keep the in-memory configuration, the switch and the
 * saved file in step. getSqliteConnection opens the database file, creating it first if needed.
 */
namespace Chart_Plugin
{
    using GarvoTix;
    using Logic.Components.EVE;
    using Mono.Data.Sqlite;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Net.Sockets;
    using System.Reflection;

    public class Chart_Base : EVESuperBase
    {
        public int parameterID = -1;
        public bool firstRequest = true;
        public SqliteConnection sqliteConnection;
        private string sqliteDbFile;
        /// <summary>
        /// Parsing max and min with this fixed format makes "12.5" read as 12.5 whatever the
        /// machine's culture is.
        /// </summary>
        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };
        /// <summary>
        /// Fallback handed to loadPluginConfig, so the plugin starts as "disabled".
        /// </summary>
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"Chart_Plugin\",\"pluginStatus\":\"disabled\"}";
        private PluginConfig pluginConfig;
        /// <summary>
        /// One entry per chart component whose customData parses to a non-null object and gets
        /// through startAfterComponentsReady without an exception.
        /// </summary>
        public List<widgetFunction> widgets = new List<widgetFunction>();
        private bool alreadyStarted = false;

        /// <summary>
        /// Every field is a string. The whole object is serialized back to JSON in
        /// updateComponentFromLogic.
        /// </summary>
        private class PluginConfig
        {
            public string configFileVersion = null, error = null, description = null, pluginStatus = null;
        }

        public override int start()
        {
            this.basePath = PlugIn.exeFolder();
            this.configFileFolder = Path.Combine(this.basePath, "plugins", "Chart", "config");
            this.pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(this.configFileFolder, this.defaultConfig));
            if (!Directory.Exists(this.configFileFolder))
                Directory.CreateDirectory(this.configFileFolder);

            // Only the path is set here. getSqliteConnection depends on start() having run first.
            sqliteDbFile = Path.Combine(configFileFolder, "plugindb.sqlite");
            return 0;
        }

        /// <summary>
        /// originalUID is the key that searchOriginalUID matches on, as EVEcomponentsReady does to
        /// find Recorder_Base.
        /// </summary>
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "Chart_Base";
            company = "JALROVEX";
            /* DO NOT CHANGE THIS UID */
            this.originalUID = "Chart_Base";
        }

        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            this.EVEdebug("Chart plugin Started", this);

            var ris_base = (Recorder_Plugin.Recorder_Base)PlugIn.globalComponentList.searchOriginalUID("Recorder_Base");
            // Subscribing and then checking initCompleted covers both orders: the recorder
            // finishing later raises the event, and the recorder having already finished triggers
            // the direct call.
            ris_base.InitComplete += new ChangedEventHandler(this.R_InitComplete);
            if (ris_base.initCompleted)
                this.R_InitComplete(null, null);
        }

        private void R_InitComplete(object sender = null, EventArgs e = null)
        {
            // Widgets are built before the message below is logged. pluginConfig is null here only
            // if deserializing the loaded configuration returned null.
            this.startAfterComponentsReady();
            if (pluginConfig != null)
                this.EVEdebug("Configuration loaded", this);
            else
                this.EVEdebug("Configuration not found", this);
        }

        public override void updateComponentFromLogic(Component c)
        {
            // Any value other than "true" or "false" leaves pluginStatus unchanged, but the
            // configuration is still pushed through updateInfo and saved.
            if (c.uid == "ChartOnOff")
            {
                if (c.value.ToString().ToLower() == "true")
                {
                    this.pluginConfig.pluginStatus = "enabled";
                }
                if (c.value.ToString().ToLower() == "false")
                {
                    this.pluginConfig.pluginStatus = "disabled";
                }
                // Routing through updateInfo keeps switch syncing and saving in one place.
                updateInfo(JsonConvert.SerializeObject(this.pluginConfig));
            }
        }

        public override string updateInfo(string json)
        {
            // Unescapes quotes so that input like {\"pluginStatus\":\"enabled\"} becomes
            // {"pluginStatus":"enabled"} before it is parsed.
            json = json.Replace("\\\"", "\"");
            this.pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);

            // Any status other than exactly "disabled", including null, takes the else branch and
            // drives the switch to "true". The switch is only updated when it differs, which
            // avoids a redundant update.
            if (this.pluginConfig.pluginStatus == "disabled")
            {
                Component comp = PlugIn.globalComponentList.searchUID("ChartOnOff");
                if (comp.value.ToString().ToLower() == "true")
                {
                    comp.updateValue("false");
                }
            }
            else
            {
                Component comp = PlugIn.globalComponentList.searchUID("ChartOnOff");
                if (comp.value.ToString().ToLower() == "false")
                {
                    comp.updateValue("true");
                }
            }

            // What is saved is the unescaped string as received, not a re-serialization of
            // pluginConfig.
            PlugIn.savePluginConfig(this.configFileFolder, json);
            this.EVEdebug("New configuration saved", this);
            return "";
        }

        public override string getInfo()
        {
            // Reads the file each time rather than returning the in-memory pluginConfig.
            return PlugIn.loadPluginConfig(this.configFileFolder, defaultConfig);
        }

        private bool isMyComponent(Component c)
        {
            return true;
        }

        public override void addedComponentFromLogic(Component c)
        {
        }

        /// <summary>
        /// Returns an open connection, or null if creating or opening fails. The caller owns the
        /// returned connection and must close it. Both branches run the same "create table if not
        /// exists", so an existing file lacking components_stats still gets the table. busy_timeout
        /// makes SQLite wait up to 3000 ms on a locked database.
        /// </summary>
        public SqliteConnection getSqliteConnection()
        {
            SqliteConnection dbconn = null;
            if (!File.Exists(sqliteDbFile))
            {
                try
                {
                    SqliteConnection.CreateFile(sqliteDbFile);
                    dbconn = new SqliteConnection("URI=file:" + sqliteDbFile + ",version=3,busy_timeout=3000");
                    dbconn.Open();
                    string createQuery = "create table if not exists  components_stats (uid VARCHAR(30) PRIMARY KEY, Chart INTEGER(10) default 0, timer Chart(15) default 0)";
                    IDbCommand dbcmd = dbconn.CreateCommand();
                    dbcmd.CommandText = createQuery;
                    int ret = dbcmd.ExecuteNonQuery();

                }
                catch (Exception e)
                {
                    // Closes a connection that opened before the failure, so the method returns
                    // null rather than an unusable handle.
                    if (dbconn != null) dbconn.Close();
                    dbconn = null;
                    EVEdebug("error creating Sqlite database: " + e.Message, this);
                    Console.WriteLine(e.Message);
                }
            }
            else
            {
                try
                {
                    dbconn = new SqliteConnection("URI=file:" + sqliteDbFile + ",version=3,busy_timeout=3000");
                    dbconn.Open();
                    string createQuery = "create table if not exists components_stats (uid VARCHAR(30) PRIMARY KEY, Chart INTEGER(10) default 0, timer Chart(15) default 0)";
                    IDbCommand dbcmd = dbconn.CreateCommand();
                    dbcmd.CommandText = createQuery;
                    int ret = dbcmd.ExecuteNonQuery();

                }
                catch (Exception e)
                {
                    if (dbconn != null) dbconn.Close();
                    dbconn = null;
                    EVEdebug("error connecting to Sqlite database: " + e.Message, this);
                    Console.WriteLine(e.Message);
                }
            }
            return dbconn;
        }

        public override void startAfterComponentsReady() {
            List<Component> compList = PlugIn.globalComponentList.findComponentsForSpecificPlugin("chart");

            foreach (Component c in compList)
            {
                string cd = c.customData;
                // The try sits inside the loop, so one malformed customData only skips that
                // component's widget.
                try
                {
                    dynamic json = JsonConvert.DeserializeObject<dynamic>(cd);
                    if (json != null)
                    {
                        widgetFunction tmpWidget = new widgetFunction();

                        tmpWidget.baseObject = this;
                        tmpWidget.mainComponent = (EVEInfo)c;
                        string i;
                        string h;
                        i = json.mainChart;
                        h = json.data1;

                        try
                        {
                            // A missing or non-numeric offset falls back to 0.
                            tmpWidget.datepickeroffset = Convert.ToInt32((string)json.datepickeroffset);
                        }
                        catch {
                            tmpWidget.datepickeroffset = 0;
                        }

                        tmpWidget.options1 = json.options1;
                        tmpWidget.defaultView = json.defaultView;
                        string k = json.dateSelector;
                        string v = json.view;
                        string o = json.selector;
                        string p = json.refreshButton;
                        string u = json.remoterefreshtime;
                        string s = json.remoterefreshpulse;
                        try
                        {
                            // Fixed scaling needs both values to parse and to differ. For example,
                            // min "0" and max "100" give a fixed 0..100 range. Equal values leave
                            // autoScale at whatever widgetFunction starts with. A missing or
                            // unparsable value switches autoScale on and zeroes both limits.
                            tmpWidget.maxChart = Convert.ToDouble((string)json.max, DecimalSeparatorFormat);
                            tmpWidget.minChart = Convert.ToDouble((string)json.min, DecimalSeparatorFormat);
                            if(tmpWidget.minChart!=tmpWidget.maxChart)
                                tmpWidget.autoScale = false;
                        }
                        catch
                        {
                            tmpWidget.autoScale = true;
                            tmpWidget.maxChart = 0;
                            tmpWidget.minChart = 0;

                        }
                        tmpWidget.daytimeslice = json.daytimeslice;
                        tmpWidget.scale = json.scale;
                        tmpWidget.title = c.title;
                        tmpWidget.dayytext = json.dayytext;
                        tmpWidget.monthytext = json.monthytext;
                        tmpWidget.weekytext = json.weekytext;
                        tmpWidget.yearytext = json.yearytext;
                        tmpWidget.dayscale = json.dayscale;
                        tmpWidget.monthscale = json.monthscale;
                        tmpWidget.weekscale = json.weekscale;
                        tmpWidget.yearscale = json.yearscale;
                        // Only the exact string "Yes" turns the axis on.
                        tmpWidget.axis = ((string)json.axis == "Yes" ? 1 : 0) == 1;
                        tmpWidget.chartMode1 = json.chartMode1;
                        if(tmpWidget.chartMode1==null)
                            tmpWidget.chartMode1 = "Line";
                        string tmpc = json.colorData;
                        // A seven-character value such as "#1A2B3C" gets "FF" appended.
                        // Substring(1, 8) then drops the first character, giving "1A2B3CFF". A
                        // nine-character value keeps its own last two digits.
                        if (tmpc.Length == 7) tmpc = tmpc + "FF";
                        tmpWidget.colorData = tmpc.Substring(1, 8);
                        tmpc = json.colorText;
                        if (tmpc.Length == 7) tmpc = tmpc + "FF";
                        tmpWidget.colorText = tmpc.Substring(1, 8);
                        tmpc = json.colorGrid;
                        // Grid and axis colours have built-in defaults when absent, unlike data
                        // and text colours.
                        if (tmpc == null)
                            tmpWidget.colorGrid = "FFFFFF20";
                        else {
                            if (tmpc.Length == 7) tmpc = tmpc + "FF";
                            tmpWidget.colorGrid = tmpc.Substring(1, 8);
                        }
                        tmpc = json.colorAxis;
                        if (tmpc == null)
                            tmpWidget.colorAxis = "FFFFFF60";
                        else {
                            if (tmpc.Length == 7) tmpc = tmpc + "FF";
                            tmpWidget.colorAxis = tmpc.Substring(1, 8);
                        }
                        string updateTime = json.updateTime;
                        string sum = json.sum;
                        // "None" marks an unused link. Chart and data links are resolved by
                        // parameter id. The other links are found by UID, built from a type prefix
                        // plus the configured value, so a selector of "5" looks up "EVETuner5".
                        if (i != "None" && i!=null)
                            tmpWidget.mainChart = (EVEInfo)base.searchByParameterId(Convert.ToInt32(i));
                        if (h != "None")
                            tmpWidget.recoderParameter1 = base.searchByParameterId(Convert.ToInt32(h));
                        // A missing data parameter is only logged. The widget is still configured
                        // and added.
                        if (tmpWidget.recoderParameter1 == null) {
                            Console.WriteLine("Problema GROSSO, manca il dato nel chart " + tmpWidget.mainComponent.parameterID);
                        }
                        if (o != "None")
                            tmpWidget.selector = (EVETuner)PlugIn.globalComponentList.searchUID("EVETuner" + o);
                        if (k != "None")
                            tmpWidget.selectorInfo = (EVEInfo)PlugIn.globalComponentList.searchUID("EVEInfo" + k);
                        if (p != "None")
                            tmpWidget.refreshButton = (EVESwitchRelease)PlugIn.globalComponentList.searchUID("EVESwitchRelease" + p);
                        if (v != "None")
                            tmpWidget.view = (EVEByte)PlugIn.globalComponentList.searchUID("EVEByte" + v);
                        if (sum != "None")
                            tmpWidget.sumOfData = (EVEInfo)PlugIn.globalComponentList.searchUID("EVEInfo" + sum);
                        // remoterefreshpulse may be absent from customData, so null is checked as
                        // well as "None".
                        if (s != null) if (s != "None")
                            tmpWidget.remoterefreshpulse = (EVESwitchRelease)PlugIn.globalComponentList.searchUID("EVESwitchRelease" + s);
                        // Convert.ToInt16 turns a null string into 0. A non-numeric value throws,
                        // and the outer catch then drops this widget.
                        tmpWidget.updateTime = Convert.ToInt16(updateTime);
                        // configure() runs only after every field above has been set, and before
                        // the widget joins the list.
                        tmpWidget.configure();
                        widgets.Add(tmpWidget);
                    }
                }
                catch (Exception e)
                {
                    EVEdebug("Error checking input parameters", null);
                    Console.WriteLine(e.Message);
                }
            }

            // Raised after every component has been processed, even if some were skipped by the
            // catch.
            this.OnInitComplete();

        }
    }
}
