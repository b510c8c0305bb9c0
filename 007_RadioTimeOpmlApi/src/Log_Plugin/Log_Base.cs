/*
 * Sets up a logging plugin and turns its assigned components into log widgets. start resolves the
 * config folder under the executable folder, loads the plugin config from it (with a built-in
 * default) and then creates the folder if it is absent. When the host reports components ready,
 * startAfterComponentsReady runs once: it builds, configures and stores one widget per "log"
 * component from that component's JSON customData. It then starts a single thread that runs
 * WriteMessages over the pending-message collection shared by all widgets, and signals that
 * initialization is complete.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using Newtonsoft.Json;
using GarvoTix;
using Logic.Components.EVE;
using Logic.Components;
using System.Threading;
using System.Data.Common;
using System.Globalization;

namespace Log_Plugin
{
    public class Log_Base : Logic.Components.EVE.EVESuperBase
    {
        public int parameterID = -1;
        public bool firstRequest = true;
        /// <summary>
        /// Passed to loadPluginConfig as the default config text, so plugin info and config can be
        /// produced even when no stored config is found.
        /// </summary>
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"Log_Plugin\",\"pluginStatus\":\"disabled\"}";
        private List<Log.widgetFunction> widgets = new List<Log.widgetFunction>();
        /// <summary>
        /// Makes widget creation and the writer thread a one-time step, even if
        /// startAfterComponentsReady is reached more than once.
        /// </summary>
        private bool alreadyStarted = false;

        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };

        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "Log_Base";
            company = "JALROVEX";
            originalUID = "Log_Base";
        }

        private class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
        }

        public override int start()
        {
            basePath = GarvoTix.PlugIn.exeFolder();
            configFileFolder = Path.Combine(basePath, "plugins", "Log", "config");

            // Stays null if the loaded text deserializes to null; EVEcomponentsReady reports which
            // case happened.
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

            // Create config directory if it doesn't exist
            if (!Directory.Exists(configFileFolder))
                Directory.CreateDirectory(configFileFolder);


            return 0;
        }

        /// <summary>
        /// Any exception that escapes widget setup is only printed to the console, so the host
        /// keeps running with whatever widgets were already added.
        /// </summary>
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try
            {
                EVEdebug("Log plugin Started", this);

                startAfterComponentsReady();

                if (pluginConfig != null)
                    EVEdebug("Configuration loaded", this);
                else
                    EVEdebug("Configuration not found", this);
            }
            catch (Exception ee)
            {
              
                Console.WriteLine(ee.Message);
            }
        }

        public override string getInfo()
        {
            // Uses configFileFolder, which only start sets, so start has to run before this
            // returns a meaningful result.
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }

     
        private PluginConfig pluginConfig;

    

        private bool isMyComponent(Component c)
        {
            return true;
        }     

    
        public override void startAfterComponentsReady()
        {
           
            if (alreadyStarted)
                return;
            // The flag is set before any work, so a later call returns at once even if this run
            // fails partway.
            alreadyStarted = true;
            List<Component> components = PlugIn.globalComponentList.findComponentsForSpecificPlugin("log");
            
            foreach (Component c in components)
            {
                string customData = c.customData;
                try
                {
                    // Empty or "null" customData yields null and the component is skipped, while
                    // malformed JSON throws and is caught below.
                    dynamic json = JsonConvert.DeserializeObject(customData);

                    if (json != null)
                    {
                        // Keys are matched by exact name, so the edge setting must be stored as
                        // "Edge", and a missing key leaves that field null. The cast to
                        // EVEParameter throws for other component types, so such a component is
                        // skipped.
                        Log.widgetFunction w = new Log.widgetFunction()
                        {
                            baseObject = this,
                            mainComponent = (EVEParameter)c,
                            component = (string)json["component"],
                            switchEnable = (string)json["switchEnable"],
                            edge = (string)json["Edge"],
                            title = (string)json["title"],
                            filename = (string)json["filename"],
                            info1 = (string)json["info1"],
                            logonchange1 = (string)json["logonchange1"],
                            info2 = (string)json["info2"],
                            logonchange2 = (string)json["logonchange2"],
                            info3 = (string)json["info3"],
                            logonchange3 = (string)json["logonchange3"],
                            info4 = (string)json["info4"],
                            logonchange4 = (string)json["logonchange4"],
                            image = (string)json["image"],
                            content = (string)json["content"],
                            everyseconds = (string)json["everyseconds"],
                            componentEnabled = (string)json["componentEnabled"],

                        };

                        // Configured before being added, so if configure throws, the widget never
                        // enters the list.
                        w.configure();

                        widgets.Add(w);
                    }
                }
                catch (Exception)
                {
                    EVEdebug("Error checking input parameters", null);
                }
            }


            // Started only after every widget is registered, so a single consumer drains the
            // static pending-message collection that all widgets share.
            var writerThread = new Thread(() => Log.widgetFunction.WriteMessages(Log.widgetFunction.messggiPendenti))
            {

            };
            writerThread.Start();
            // Called last so completion is signaled only once the widgets exist and the writer
            // thread is running.
            OnInitComplete();

            

        }

    
    }
}
