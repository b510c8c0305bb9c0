/*
 * Adds a component to the host platform that drives relative-value widgets. start() reads the
 * plugin config JSON, passing a built-in default text, and opens a SQLite database in the plugin's
 * config folder. Once all components are ready, startAfterComponentsReady runs a single time. It
 * creates the recordData table, then builds and configures a widgetFunction for each component
 * assigned to the relativevalue plugin, using the parameter ids in that component's customData.
 * start() must run first, because it assigns the db connection that the later step uses.
 */
#define tr
#define oldway

using System;

using System.Reflection;

using System.Timers;

using System.Globalization;
using System.Collections.Generic;


using GarvoTix;
using Logic;
using Logic.Components.EVE;

using System.IO;

using Newtonsoft.Json;

namespace RelativeValue_Plugin
{
    public class RelativeValue_Base : EVESuperBase
    {
        static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };
        private class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
        }
        public int parameterID = -1;
        public bool firstRequest = true;

        public SQLite.SQLiteAsyncConnection db;
        string sqliteDbFile;

        /// <summary>
        /// Fallback config text handed to loadPluginConfig; its keys match the fields of
        /// PluginConfig.
        /// </summary>
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"RelativeValue_Plugin\",\"pluginStatus\":\"disabled\"}";
        private PluginConfig pluginConfig;

        private List<RelativeValue.widgetFunction> widgets = new List<RelativeValue.widgetFunction>();
        /// <summary>
        /// Guard that makes startAfterComponentsReady run once, even if the host calls it both
        /// directly and through EVEcomponentsReady.
        /// </summary>
        private bool alreadyStarted = false;


        public override void setComponentInitVar()
        {
            base.setComponentInitVar();

            name = "RelativeValue_Base";
            company = "JALROVEX";
            originalUID = "RelativeValue_Base";
        }

        public override int start()
        {
            basePath = GarvoTix.PlugIn.exeFolder();
            configFileFolder = Path.Combine(basePath, "plugins", "RelativeValue", "config");
            // The config is read before the folder existence check below, with defaultConfig
            // passed along as the fallback text.
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

            if (!Directory.Exists(configFileFolder))
                Directory.CreateDirectory(configFileFolder);

            sqliteDbFile = Path.Combine(configFileFolder, "plugindb.sqlite");
            // If opening the connection throws, the error is only written to the console, db stays
            // unassigned and startup still continues through base.start().
            try
            {
                db = new SQLite.SQLiteAsyncConnection(sqliteDbFile);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }

            return base.start();
        }

        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try
            {
                EVEdebug("RelativeValue plugin Started", this);

                // Widgets are built before the message below, which only reports whether start()
                // produced a deserialized config.
                startAfterComponentsReady();

                if (pluginConfig != null)
                    EVEdebug("Configuration loaded", this);
                else
                    EVEdebug("Configuration not found", this);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public override string getInfo()
        {
            // Returns the raw JSON text from loadPluginConfig, not a re-serialized form of the
            // pluginConfig field.
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }

        private bool isMyComponent(Component c)
        {
            return true;
        }

        public override void addedComponentFromLogic(Component c)
        {
        }

        public override void startAfterComponentsReady()
        {
            if (alreadyStarted)
                return;

            alreadyStarted = true;

            // Blocks until the table exists, so it is in place before the widgets' configure()
            // writes to it. This runs even when no widgets were found.
            db.CreateTableAsync<RelativeValue.widgetFunction.recordData>().Wait();

            // Only components tagged for the relativevalue plugin become widgets.
            var components = PlugIn.globalComponentList.findComponentsForSpecificPlugin(@"relativevalue");

            foreach (var plugincomponent in components)
            {
                var cd = plugincomponent.customData;

                try
                {
                    // A customData of the JSON literal null deserializes to null and is skipped;
                    // malformed JSON or a failed cast below throws into the catch.
                    var customData = JsonConvert.DeserializeObject<dynamic>(cd);

                    if (customData != null)
                    {
                        var function = new RelativeValue.widgetFunction();
                        function.baseObject = this;
                        function.mainComponent = (EVEInfo)plugincomponent;
                        // Each key holds a parameter id string; searchByParameterId receives the
                        // matching widgetFunction field by ref so it is filled in place.
                        searchByParameterId((string)customData["sorgente"], ref function.sorgente);
                        searchByParameterId((string)customData["year"], ref function.year);
                        searchByParameterId((string)customData["week"], ref function.week);
                        searchByParameterId((string)customData["month"], ref function.month);
                        searchByParameterId((string)customData["day"], ref function.day);
                        searchByParameterId((string)customData["customizedcounting"], ref function.customizedcounting);
                        // These two values are assigned straight from the dynamic JSON tokens and
                        // converted to the field types at runtime, so a wrong type throws here.
                        function.custominterval = customData["custominterval"];
                        function.updateonchange = customData["updateonchange"];
                        
                        // configure() runs only after every field is set; a widget joins the list
                        // only if configure() does not throw.
                        function.configure();
                        widgets.Add(function);
                    }
                }
                catch (Exception)
                {
                    // A failure affects only this component; the loop goes on with the rest.
                    EVEdebug("Error checking input parameters", null);
                }
            }

            // Signalled after the loop, even when some or all components failed.
            OnInitComplete();
        }
    }
}
