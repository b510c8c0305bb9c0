/*
 * Loads this plugin's JSON settings, makes sure its config folder exists and opens a SQLite
 * connection there when started. Once the host reports its components ready, it finds the
 * components marked for "ifthen" and reads each one's customData JSON. It turns each component
 * into a widgetFunction whose references to other components are resolved by parameter id,
 * configures it and keeps it in a list. start must run first, because it sets configFileFolder and
 * pluginConfig, which the ready handler and getInfo read.
 */
using IfThen;
using Logic.Components.EVE;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;


namespace IfThen_Plugin
{
    public class IfThen_Base : EVESuperBase
    {


        public int parameterID = -1;
        //public constructor
        public IfThen_Base()
        {
        }


        //internal variables
        public bool firstRequest = true;
        /// <summary>
        /// Fixed separators ("." for decimals, "," for groups) so number text does not depend on
        /// the machine's culture.
        /// </summary>
        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo
        {
            NumberDecimalSeparator = ".",
            NumberGroupSeparator = ","
        };

        /// <summary>
        /// Stays null if the constructor in start throws, because that exception is only written to
        /// the console.
        /// </summary>
        public SQLite.SQLiteAsyncConnection db;
        private string sqliteDbFile;

        /// <summary>
        /// Target type for the JSON returned by loadPluginConfig; every field is a string.
        /// </summary>
        private class PluginConfig
        {
            public string configFileVersion        = null;
            public string error                    = null;
            public string description              = null;
            public string pluginStatus             = null;

        }
        /// <summary>
        /// Concatenates to
        /// {"configFileVersion":"1.0","error":0,"description":"IfThen_Plugin","pluginStatus":"disabled"}
        /// and is passed with the folder to loadPluginConfig in both start and getInfo.
        /// </summary>
        private string defaultConfig = "{" +
           "\"configFileVersion\":"         + "\"" + "1.0"          + "\"," +
           "\"error\":"                     + "0"                   + "," +
           "\"description\":"               + "\"" + "IfThen_Plugin"  + "\"," +
           "\"pluginStatus\":"              + "\"" + "disabled"     + "\"" +
        "}";



        private PluginConfig pluginConfig;

        public override void setComponentInitVar()
        {
            // The base runs first, so the three identity values below are the ones left in place.
            base.setComponentInitVar();
            name = "IfThen_Base";
            company = "JALROVEX";
            originalUID = "IfThen_Base";
        }

        /// <summary>
        /// Holds one entry per component that survives parsing and is not disabled; filled only by
        /// startAfterComponentsReady.
        /// </summary>
        private List<widgetFunction> widgets = new List<widgetFunction>();

        public override int start()
        {

            basePath = GarvoTix.PlugIn.exeFolder();

            // With an exe folder of C:\App this gives C:\App\plugins\IfThen\config.
            configFileFolder = Path.Combine(basePath, "plugins", "IfThen", "config"); //plugin folder (only for the configuration file)
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(GarvoTix.PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

            // Creates the folder if it is missing, so the database file built below has a parent
            // directory.
            if (!Directory.Exists(configFileFolder))
                Directory.CreateDirectory(configFileFolder);

            sqliteDbFile = Path.Combine(configFileFolder, "plugindb.sqlite");

          
            try
            {
                db = new SQLite.SQLiteAsyncConnection(sqliteDbFile, false);
            }            
            catch (System.Exception ex)
            {
                // On failure the error is only printed, and start still returns 0.
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }

            return 0;

        }

        /// <summary>
        /// Wiring runs before the config message is logged; any exception is printed and not
        /// rethrown.
        /// </summary>
        public override void EVEcomponentsReady(object s = null, EventArgs e = null) //on comoponents ready event
        {
            try
            {
                EVEdebug("IfThen plugin Started", this);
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

        //plugin interaction functions
        public override string getInfo() //return something to EVE
        {
            // Calls loadPluginConfig again on each request instead of serializing the pluginConfig
            // read in start.
            return GarvoTix.PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }
        // END plugin interaction functions

        private bool alreadyStarted = false;

        private bool isMyComponent(GarvoTix.Component c)
        {

            return true;
        }


        public override void addedComponentFromLogic(GarvoTix.Component c)
        {

        }
        public override void startAfterComponentsReady()
        {
            // The flag limits the body to one run per instance, even if the ready event fires
            // again.
            if (alreadyStarted)
                return;

            alreadyStarted = true;

            // Let's find all ifthen components
            List<GarvoTix.Component> comps = GarvoTix.PlugIn.globalComponentList.findComponentsForSpecificPlugin("ifthen");
            // If one or more components are ifthen, let's handle them
            foreach (GarvoTix.Component c in comps )
            {

                string configurationData = c.customData;
                try
                {
                    
                    
                    // A null result skips the component without any log message.
                    dynamic component = JsonConvert.DeserializeObject(configurationData);
                    if (component != null)
                    {
                        widgetFunction w = new widgetFunction();

                        w.baseObject = this;
                        w.mainComponent = (EVEInfo)c;

                        // A component is skipped only when this value is exactly the string
                        // "false"; a missing key counts as enabled. The skip happens before the
                        // new widget is added.
                        if ((string)component["componentEnabled"] == "false")
                        {
                            continue;
                        }

                        // The trigger and "and" lookups each have their own empty catch, so a
                        // failed lookup leaves that field unset and the rest still runs.
                        try
                        {
                            try
                            {
                                w.triggerComponent = EVESuperBase.searchByParameterId((string)component["triggerComponent"]);

                            }
                            catch
                            {
                            }

                            try
                            {
                                w.andComponent = EVESuperBase.searchByParameterId((string)component["andComponent"]);
                                w.andComponentValue = (string)component["andComponentValue"];
                            }
                            catch
                            {
                            }

                            // A throw anywhere from here to the else block ends this outer try
                            // early, skipping the later assignments, but configure and Add still
                            // run.
                            w.ifComponent = EVESuperBase.searchByParameterId((string)component["ifcomponent"]);



                            // Assigned from the raw token, without the string cast used for the
                            // other fields.
                            w.condition = component["condition"];
                            w.checkValue = (string)component["checkValue"];



                            string ifcomponent1 = (string)component["ifcomponent1"];
                            // "None" means there is no second condition, and ifComponent1 keeps
                            // its default.
                            if (ifcomponent1 != "None")
                                 w.ifComponent1 = EVESuperBase.searchByParameterId(ifcomponent1);

                            w.condition1 = component["condition1"];
                            w.checkValue1 = (string)component["checkValue1"];

                            w.thenComponent = EVESuperBase.searchByParameterId((string)component["thencomponent"]);
                            w.setThenValue = (string)component["setValue"];

                        
                            

                            w.ignoreStartupValue = (string)component["ignoreStartupValue"];

                            w.ignoreStartupValue1 = (string)component["ignoreStartupValue1"];


                            // The three assignments share one try: if the elsecomponent lookup
                            // throws, setElseValue and thenComponentValue are not set either.
                            try
                            {
                                w.elseComponent = EVESuperBase.searchByParameterId((string)component["elsecomponent"]);


                                w.setElseValue = (string)component["setElseValue"];

                                w.thenComponentValue = EVESuperBase.searchByParameterId((string)component["thenvaluecomponent"]);

                            }
                            catch
                            {
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Error:" + ex.Message);
                        }

                        // Each remaining lookup is guarded separately, so one bad id does not stop
                        // the others.
                        try
                        {
                            w.elseComponentValue = EVESuperBase.searchByParameterId((string)component["elsevaluecomponent"]);
                        }
                        catch
                        {
                        }

                        try
                        {
                            w.checkComponentValue = EVESuperBase.searchByParameterId((string)component["checkComponentValue"]);
                        }
                        catch
                        {
                          
                        }

                        try
                        {
                            w.checkComponentValue1 = EVESuperBase.searchByParameterId((string)component["checkComponentValue1"]);
                        }
                        catch
                        {
                            
                        }

                        // Called only after every field that could be resolved has been assigned.
                        w.configure();

                        widgets.Add(w);
                    }
                }
                catch (Exception ex)
                {
                    // A failure while parsing or wiring logs one generic line; this component is
                    // dropped and the loop moves on.
                    EVEdebug("Error checking input parameters", null);
                }



    
            }

            // Called once after the loop ends, even when no ifthen components were found.
            OnInitComplete();
        }



    }
}
