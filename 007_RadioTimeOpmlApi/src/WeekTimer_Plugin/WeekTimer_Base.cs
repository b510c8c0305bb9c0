/*
 * Sets up the WeekTimer component and its widgets. start builds the config folder path under the
 * executable folder, loads the plugin configuration and opens an asynchronous SQLite connection to
 * a database file in that folder. startAfterComponentsReady then reads each WeekTimer widget's
 * JSON settings and builds one widgetFunction per widget. A static table maps ids to event forms,
 * so sendEvents can pass a timer change to the form registered under that id. getInfo reads from
 * configFileFolder, so start must run before it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Logic.Components.EVE;
using GarvoTix;
using System.Runtime.CompilerServices;
using System.IO;
using System.Reflection;
using SQLite;


namespace WeekTimer_Plugin
{
    public class WeekTimer_Base : Logic.Components.EVE.EVESuperBase
    {

       
        // internal serialization
        public int parameterID = -1;
        public bool firstRequest = true;

        public SQLiteAsyncConnection db;
        private string sqliteDbFile;

        /// <summary>
        /// JSON passed to loadPluginConfig with the folder path, both when start loads the
        /// configuration and when getInfo reads it.
        /// </summary>
        private string defaultConfig =
            "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"WeekTimer_Plugin\"" +
            ",\"pluginStatus\":\"enabled\"}";
        /// <summary>
        /// Filled only in startAfterComponentsReady, one entry per widget whose settings parse and
        /// configure without an exception.
        /// </summary>
        public List<WeekTimer.widgetFunction> widgets = new List<WeekTimer.widgetFunction>();

        /// <summary>
        /// Method where you can store initial values and the other stuff related to component initial execution. An obvious example is setting of componentUID and other specific initial setting to make the component usable.
        /// </summary>
            public override void setComponentInitVar()
            {
            base.setComponentInitVar();

                name = "WeekTimer_Base";
                company = "JALROVEX";
                originalUID = "WeekTimer_Base";
                

        }

      

        public override int start()
        {
            //=== Loading file ===
            basePath = GarvoTix.PlugIn.exeFolder();
            // Settings for Logic Plugins
            configFileFolder = System.IO.Path.Combine(basePath, "plugins", "WeekTimer", "config");
            // The deserialized result replaces plugin.pluginConfig, so a later call to start
            // reloads and overwrites it.
            plugin.pluginConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<GarvoTix.PlugIn.PluginConfig>(GarvoTix.PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

            if (!System.IO.Directory.Exists(configFileFolder))
                System.IO.Directory.CreateDirectory(configFileFolder);

            sqliteDbFile = System.IO.Path.Combine(configFileFolder, "plugindb.sqlite");
            try
            {
                // With storeDateTimeAsTicks false, sqlite-net stores DateTime values as text
                // instead of tick counts. If opening fails, the exception is only logged and db
                // stays null, so code that uses db must handle that case.
                db = new SQLiteAsyncConnection(sqliteDbFile, storeDateTimeAsTicks: false);



            }
            catch (Exception x)
            {
                Console.WriteLine(x.Message);
                Console.WriteLine(x.StackTrace);
            }

           
      
           return 0;

        }

        /// <summary>
        /// Returns the raw configuration JSON, not a parsed object; configFileFolder is set only by
        /// start.
        /// </summary>
        public override string getInfo()
        {
            return GarvoTix.PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }

        bool isMyComponent(GarvoTix.Component c)
        {
          
            return true;
        }

        /// <summary>
        /// This method is run after all other components are ready 
        /// </summary>
        public override void startAfterComponentsReady()
        {
            var widgetList = GarvoTix.PlugIn.globalComponentList.findComponentsForSpecificPlugin("weektimer");
            //handle widgets building
            foreach (GarvoTix.Component i in widgetList)
            {
                var jsonstringWidget = i.customData;
                try
                {
                    // A setting that is not valid JSON, or null customData, throws here; the catch
                    // logs it and moves on to the next widget.
                    dynamic  widgetSetting = Newtonsoft.Json.JsonConvert.DeserializeObject<Object>(jsonstringWidget); // this serialize array into object

                    if (widgetSetting != null)
                    {
                                               WeekTimer.widgetFunction w = new WeekTimer.widgetFunction();
                        w.baseObject = this;
                        w.mainComponent = (EVEInfo)i;
                       // Reads "default" as a string and compares it case-insensitively, so "True"
                       // gives true and "yes" gives false. A missing key makes ToLower throw, and
                       // a component that is not an EVEInfo fails the cast above it; in both cases
                       // that widget is skipped.
                       w.defaultWeekTimers = ((string)widgetSetting["default"]).ToLower() == "true";
                       w.configure();
                        widgets.Add(w);
                    }                 

                }
                catch (Exception x)
                {
                    Console.WriteLine(x.Message);
                    EVEdebug(x.Message, this);
                    EVEdebug(x.StackTrace, this);

                }
            }


            // Called once after the loop, even if every widget failed.
            OnInitComplete();
        }

       // Storage Form Events
        private static Dictionary<string, LogicServer.Plugins.WeekTimer.WeekTimerEventBase> _weekTimerEventBase = new Dictionary<string, LogicServer.Plugins.WeekTimer.WeekTimerEventBase>();

        /// <summary>
        /// Rejects an empty id, a null form or an id already in use, so the first form registered
        /// under an id stays until it is removed.
        /// </summary>
        public static bool Subscribe(string id, LogicServer.Plugins.WeekTimer.WeekTimerEventBase form)
        {
            if (!string.IsNullOrEmpty(id) &&   form != null && !_weekTimerEventBase.ContainsKey(id))
            {
                _weekTimerEventBase.Add(id, form);
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool Unsubscribe(string id, LogicServer.Plugins.WeekTimer.WeekTimerEventBase form)
        {
            // Only the id decides what is removed; the form argument just has to be non-null and
            // need not be the form that was registered.
            if (!string.IsNullOrEmpty(id) && form != null && _weekTimerEventBase.ContainsKey(id))
            {
                _weekTimerEventBase.Remove(id);
                return true;
            }
            else
            {
                return false;
            }
        }

        public static void sendEvents(String uid)
        {
            LogicServer.Plugins.WeekTimer.WeekTimerEventBase form;

                // If no form is registered under uid, nothing happens.
                if (_weekTimerEventBase.TryGetValue(uid, out form))
                {
                    form.timerChanged(uid);                  
                }

        }

        // This is for default serialization format of decimals with decimal point.
        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo()
        {
            NumberDecimalSeparator = ".",
            NumberGroupSeparator = ","
        };


    }

}
