/*
 * Keeps the plugin's on/off state as JSON in a config folder beside the executable, keeps it in
 * step with the "remoteScenarioOnOff" switch, and builds widget functions from components' custom
 * data. start must run first: it sets the folder, the database path and an async SQLite
 * connection. EVEcomponentsReady then runs startAfterComponentsReady once, which turns each
 * matching component's customData ("input", "edge") into a configured widgetFunction. Switch
 * changes flow through updateComponentFromLogic into updateInfo, which parses the JSON, syncs the
 * switch and saves the file; getInfo reads that file back. getSqliteConnection separately opens a
 * Mono SQLite connection and creates the components_stats table if needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Xml.XPath;
using System.Data;
using System.Diagnostics;
using SQLite;
using System.Net.Mail;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using GarvoTix;
using Logic.Components.EVE;
using System.Reflection;

namespace remoteScenario_Plugin
{
    public class remoteScenario_Base : Logic.Components.EVE.EVESuperBase
    {
        /// <summary>
        /// Path of plugindb.sqlite inside the config folder; only set in start, so
        /// getSqliteConnection needs start to have run.
        /// </summary>
        private string sqliteDbFile;
        /// <summary>
        /// Stays null if the constructor in start throws, because that exception is only written to
        /// the console.
        /// </summary>
        public SQLiteAsyncConnection db;

        public int parameterID = -1;
        public bool firstRequest = true;
        /// <summary>
        /// Fixed separators ("." for decimals, "," for groups) so number text does not depend on
        /// the machine culture.
        /// </summary>
        private readonly static System.Globalization.NumberFormatInfo DecimalSeparatorFormat = new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };
        /// <summary>
        /// Fields bind by name to the JSON keys, e.g. "pluginStatus":"disabled" in defaultConfig.
        /// </summary>
        private class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
        }
        private PluginConfig pluginConfig;

        /// <summary>
        /// Fallback text handed to loadPluginConfig, so a fresh install starts disabled.
        /// </summary>
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"remoteScenario_Plugin\",\"pluginStatus\":\"disabled\"}";

        /// <summary>
        /// Filled by startAfterComponentsReady with one entry per component whose customData parsed
        /// and configured.
        /// </summary>
        private List<remoteScenario.widgetFunction> widgets = new List<remoteScenario.widgetFunction>();

        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "remoteScenario_Base";
            company = "JALROVEX";
            originalUID = "remoteScenario_Base";
        }//setComponentInitVar

        public override int start()
        {
            basePath = GarvoTix.PlugIn.exeFolder();
            configFileFolder = System.IO.Path.Combine(basePath, "plugins", "remoteScenario", "config");
            // Folder is <exe folder>/plugins/remoteScenario/config; the loaded config is stored on
            // the plugin object, not on this class's pluginConfig field.
            plugin.pluginConfig = JsonConvert.DeserializeObject<PlugIn.PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));


            if (!System.IO.Directory.Exists(configFileFolder))
                System.IO.Directory.CreateDirectory(configFileFolder);
            sqliteDbFile = System.IO.Path.Combine(configFileFolder, "plugindb.sqlite");

            try
            {
                // Create a new connection
                db = new SQLiteAsyncConnection(sqliteDbFile);
                
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);

            }


            return 0; // Return 0 to indicate success
        }
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {

            EVEdebug("user Scenario plugin Started", this);
            startAfterComponentsReady();


            // Checks the private field, which only updateComponentFromLogic and updateInfo assign.
            if (pluginConfig != null)
                EVEdebug("Configuration loaded", this);
            else
                EVEdebug("Configuration not found", this);
        }//EVEcomponentsReady


        //This method is called when a component is read from Logic. It describes what to do when the value of a component changes.
        public override void updateComponentFromLogic(GarvoTix.Component c)
        {

            if (c.uid == "remoteScenarioOnOff")
            {
                // Loads lazily from getInfo; a null parse result is replaced by an empty
                // PluginConfig.
                if (pluginConfig == null)
                    pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(getInfo()) ?? new PluginConfig();
                // Only "true" or "false" (any case) change the status; any other value keeps it,
                // but the config is still saved below.
                if (c.value.ToString().ToLower() == "true")
                {
                    pluginConfig.pluginStatus = "enabled";
                }
                if (c.value.ToString().ToLower() == "false")
                {
                    pluginConfig.pluginStatus = "disabled";
                }
                updateInfo(JsonConvert.SerializeObject(pluginConfig));
            }



        }//updateComponentFromLogic

        public override string updateInfo(string json)
        {

            // Unescapes quotes so escaped JSON parses, e.g. {\"pluginStatus\":\"enabled\"} becomes
            // {"pluginStatus":"enabled"}.
            json = json.Replace("\\\"", "\"");

            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);


            // Any status other than "disabled", including null, counts as enabled; the switch is
            // only updated when it disagrees with the status.
            if (pluginConfig.pluginStatus == "disabled")
            {
                // Get the component
                GarvoTix.Component c0 = PlugIn.globalComponentList.searchUID("remoteScenarioOnOff");

                if (c0.value.ToString().ToLower() == "true")
                {
                    // Update the value
                    c0.updateValue("false");
                }
            }
            else
            {
                // Get the component
                GarvoTix.Component c0 = PlugIn.globalComponentList.searchUID("remoteScenarioOnOff");

                if (c0.value.ToString().ToLower() == "false")
                {
                    // Update the value
                    c0.updateValue("true");
                }
            }

            // Saves the unescaped text as received, not a re-serialized pluginConfig.
            PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);
            return "";

        }//updateInfo


        //This method is used to deliver user plugin editing dialog values
        public override string getInfo()
        {
            // Gives the saved config text, or defaultConfig through loadPluginConfig.
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }//getInfo

        private bool isMyComponent(GarvoTix.Component c)
        {
            return true;
        }//isMyComponent


        public override void addedComponentFromLogic(GarvoTix.Component c)
        {
            //When the user creates a new component in Logic, it is sent here
            //If the new component relates to any of this plugins function eg. Sensors / actuators - then the developer can find and use it here.

        }//addedComponentFromLogic


        /// <summary>
        /// Returns an open connection, or null after any error; the caller owns it and must close
        /// it.
        /// </summary>
        public Mono.Data.Sqlite.SqliteConnection getSqliteConnection()
        {
            Mono.Data.Sqlite.SqliteConnection r = null;
            // A missing file is created first; then both branches open the same URI and run the
            // same table statement.
            if (!System.IO.File.Exists(sqliteDbFile))
            {
                // need to create the database 
                try
                {
                    Mono.Data.Sqlite.SqliteConnection.CreateFile(sqliteDbFile);
                    // busy_timeout=3000 lets a call wait up to 3000 ms on a locked database
                    // instead of failing at once.
                    r = new Mono.Data.Sqlite.SqliteConnection("URI=file:" + sqliteDbFile + ",version=3,busy_timeout=3000");
                    r.Open();
                    // "if not exists" lets this run on every call without error when the table is
                    // already there.
                    String sql = "create table if not exists  components_stats (uid VARCHAR(30) PRIMARY KEY, remoteScenario INTEGER(10) default 0, timer remoteScenario(15) default 0)";
  
                    System.Data.IDbCommand command = r.CreateCommand();
                    command.CommandText = sql;
                    int result = command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // Closes a half-opened connection so that null is the only failure signal
                    // returned.
                    if (r != null)
                        r.Close();
                    r = null;
                    EVEdebug("error creating Sqlite database: " + ex.Message, this);
                    Console.WriteLine(ex.Message);
                }

            }
            else
            {
                try
                {
                    r = new Mono.Data.Sqlite.SqliteConnection("URI=file:" + sqliteDbFile + ",version=3,busy_timeout=3000");
                    r.Open();
                    String sql = "create table if not exists components_stats (uid VARCHAR(30) PRIMARY KEY, remoteScenario INTEGER(10) default 0, timer remoteScenario(15) default 0)";
                    System.Data.IDbCommand command = r.CreateCommand();
                    command.CommandText = sql;
                    int result = command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (r != null)
                        r.Close();
                    r = null;
                    EVEdebug("error connecting to Sqlite database: " + ex.Message, this);
                    Console.WriteLine(ex.Message);
                }
            }
            return r;
        }

        /// <summary>
        /// Guard that makes startAfterComponentsReady run once per instance.
        /// </summary>
        private bool alreadyStarted = false;
        public override void startAfterComponentsReady()
        {
            if (alreadyStarted)
                return;
            alreadyStarted = true;
            // Only components tied to "remoteScenario" are turned into widgets.
            List<GarvoTix.Component> components = PlugIn.globalComponentList.findComponentsForSpecificPlugin("remoteScenario");

            foreach (GarvoTix.Component c in components)
            {
                String s = c.customData;
                try
                {
                    // Null or empty customData gives null and is skipped; malformed JSON throws
                    // and is caught below.
                    dynamic jsonObject = JsonConvert.DeserializeObject<dynamic>(s);
                    
                    if (jsonObject != null)
                    {
 
                        remoteScenario.widgetFunction p = new remoteScenario.widgetFunction();
                        p.baseObject = this;
                        // If c is not an EVEInfo, mainComponent is null and the next line throws
                        // into the catch, so that component is skipped.
                        p.mainComponent = c as EVEInfo;
                        p.mainComponent.usedIn.Add("remoteScenario", p);
                        // Missing "input" or "edge" keys give null strings.
                        p.component = (string)jsonObject["input"];
                        p.edge = (string)jsonObject["edge"];

                        // configure runs before Add, so a widget whose configure throws never
                        // enters the list.
                        p.configure();
                        widgets.Add(p);

                    }
                }
                catch (Exception e)
                {
                    // Logs and carries on with the next component; one bad entry does not stop the
                    // loop.
                    EVEdebug("Error checking input parameters", null);
                }
   
            }
           
        }
    }

}
