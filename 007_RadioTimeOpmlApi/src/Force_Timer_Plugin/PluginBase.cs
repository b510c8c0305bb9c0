/*
 * Builds a timer component that keeps its JSON settings in a config folder under the executable,
 * opens a SQLite file there and hands the connection to dbRequests. Once the other components are
 * ready, it subscribes to a data tunnel component and to a minute-change event. On each minute it
 * runs the timers that dbRequests returns for that minute. Tunnel requests either read the timers
 * for a component reference and reply through the tunnel, or store a new list. The ForceTimerOnOff
 * switch and the pluginStatus setting are kept in step through updateComponentFromLogic and
 * updateInfo. Force_Timer_Plugin creates and starts the component in Setup, so start runs before
 * the later callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using GarvoTix;
using GarvoTix.Components;
using System.IO;
using Logic.Components.EVE;
using System.IO.Ports;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Diagnostics;
using System.Reflection;


using Newtonsoft.Json;

using System.Net.Http;
using System.Net.Http.Headers;
using SQLite;



namespace Force_Timer_Plugin
{
    public class Force_Timer_Base : EVESuperBase
    {


        public int parameterID = -1;
        public bool firstRequest = true;
        /// <summary>
        /// Asynchronous connection opened in start. It stays null if opening the file throws.
        /// </summary>
        public SQLiteAsyncConnection db;

        /// <summary>
        /// Full path of plugindb.sqlite inside the config folder, set in start.
        /// </summary>
        string sqliteDbFile;


        /// <summary>
        /// Shape of the JSON settings, filled by Newtonsoft by field name. pluginStatus is the
        /// field that drives the on/off switch in updateInfo.
        /// </summary>
        class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;

        }


        /// <summary>
        /// Fallback JSON passed to loadPluginConfig and returned by getInfo when nothing else is
        /// loaded; the plugin starts disabled.
        /// </summary>
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"Force_Timer_Plugin\",\"pluginStatus\":\"disabled\"}";

        private PluginConfig pluginConfig;

        /// <summary>
        /// Runs the base setup first, so these identity values replace whatever the base assigned.
        /// </summary>
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "Force_Timer_Base";
            company = "JALROVEX";
            originalUID = "Force_Timer_Base";
        }

        public override int start()
        {

            // configFileFolder becomes exe folder, then plugins, then ForceTimer, then config.
            // updateInfo and getInfo use it later, so start must run before them.
            basePath = GarvoTix.PlugIn.exeFolder();
            // Set the config path to plugins/ForceTimer/config
            
            configFileFolder = @Path.Combine(basePath,"plugins", "ForceTimer", "config");

            // Load Plugin configuration
            pluginConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<Force_Timer_Base.PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));
          
            // If the config folder doesn't exist, create it
            if (!Directory.Exists(@configFileFolder))
                Directory.CreateDirectory(@configFileFolder);

            // The folder exists by now because it was created just above, so SQLite can create the
            // file on first run.
            sqliteDbFile = @Path.Combine(configFileFolder, "plugindb.sqlite");
            // open a sqlite DB connection and use or create the file plugindb.sqlite inside the config folder
            try
            {
                // The false argument tells sqlite-net not to store DateTime values as ticks.
                db = new SQLiteAsyncConnection(@sqliteDbFile, false);
                // The dbRequests instance is not kept here; later code reaches it only through its
                // static methods.
                new LogicServer.Plugins.ForceTimer.dbRequests(db);
            } 
            catch (Exception e)
            {
                // Failures are only printed. start still returns 0, and db may be left null.
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
           

            return 0;
        }

        /// <summary>
        /// Calls startAfterComponentsReady, which guards itself, then logs whether the settings
        /// could be deserialized.
        /// </summary>
        public override void EVEcomponentsReady(object s = null, EventArgs e = null) // Here we can start the plugin
        {
                try
                {
                    
                    EVEdebug("Force timer plugin Started", this);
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

        // This is called when something in Logic is changed, meaning the plugin config has been changed in Logic XML.
        // Do not delete, this is here for updating plugin configuration from Logic
        public override void updateComponentFromLogic(Component c)
        {
            // Reacts only to the switch that Setup added as a sub-component. Other components are
            // ignored.
            if (c.uid == "ForceTimerOnOff")
            {
                // The switch value is compared in lower case. Any value other than true or false
                // leaves the status as it is, but it still goes through updateInfo below.
                if (c.value.ToString().ToLower() == "true")
                {
                    // Enable the Timer logic
                    pluginConfig.pluginStatus = "enabled";
                }

                if (c.value.ToString().ToLower() == "false")
                {
                    // Disable the timer logic
                    pluginConfig.pluginStatus = "disabled";
                }

                // Sends the settings through updateInfo so that syncing the switch and saving the
                // file share one path. The switch already matches the status here, so updateInfo
                // does not rewrite it.
                updateInfo(Newtonsoft.Json.JsonConvert.SerializeObject(pluginConfig));


            }
        }

        // Do not delete, this functions are here for updating configuration from the custom plugin editor
        public override string updateInfo(string json)
        {
            // Turns escaped quotes into plain quotes, so text such as {\"a\":1} parses. The
            // unescaped text is also what gets saved below.
            json = json.Replace("\\\"", "\"");
            pluginConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<Force_Timer_Base.PluginConfig>(json);

            
            // Check if the plugin config is disabled, so we update the visual plugin status in Logic
            if (pluginConfig.pluginStatus == "disabled")
            {
                // Any status other than exactly "disabled", including null or "enabled", counts as
                // enabled and takes the else branch.
                Component c = PlugIn.globalComponentList.searchUID("ForceTimerOnOff");
                if (c.value.ToString().ToLower() == "true")
                {
                    // The switch is written only when it differs from the status.
                    c.updateValue("false");
                }
            } else
            {
                Component c = PlugIn.globalComponentList.searchUID("ForceTimerOnOff");
                if (c.value.ToString().ToLower() == "false")
                {
                    // Enable the Timer logic
                    c.updateValue("true");
                }
            }

            // Saves the incoming text itself, not pluginConfig serialized again.
            PlugIn.savePluginConfig(configFileFolder, json);

            
            EVEdebug("New configuration saved", this);

            // Returns an empty string to the caller after the save.
            return "";
        }

        // Do not delete, this is here for updating the plugin config in the Logic custom plugin editor
        public override string getInfo() // JSON configuration to be sent to plugin editor
        {
            // Reads the file again rather than serializing pluginConfig, so the editor sees the
            // last saved settings.
            string config = PlugIn.loadPluginConfig(configFileFolder, defaultConfig);

            return config;
        }

        public override void addedComponentFromLogic(Component c)
        {
        }

        /// <summary>
        /// Tunnel component found in startAfterComponentsReady. It stays null if the lookup fails.
        /// </summary>
        private EVEInfo logicDataTunnel = null;
        
        

        /// <summary>
        /// Set on the first call. Because return leaves the method, later calls also skip
        /// OnInitComplete.
        /// </summary>
        private bool alreadyStarted = false;
        public override void startAfterComponentsReady()
        {
            try
            {
               
                
                if (alreadyStarted) return;
                alreadyStarted = true;


                // If the component found is not an EVEInfo, the cast throws and the catch below
                // logs it. alreadyStarted is already true, so the lookup is never retried.
                logicDataTunnel = (EVEInfo)PlugIn.globalComponentList.searchUID("EVEInfo999998");

                if (logicDataTunnel != null)
                {
                    logicDataTunnel.Change += LogicDataTunnel_Change;
                }

                // Every minute the stored timers apply their value at start and release it at the end
                GarvoTix.libs.Utils.TimingEvents.MinuteChanged += TimingEvents_MinuteChanged;
                
            
            }
            catch (Exception)
            {
                EVEdebug("Error checking input parameters", null);
            }

            // Reached after a failure as well, so initialisation is still reported complete.
            OnInitComplete();

        }

        /// <summary>
        /// Gets the timers due this minute and runs each one on its own. A failing timer is only
        /// printed and does not stop the rest; a null list does nothing.
        /// </summary>
        private void TimingEvents_MinuteChanged(object sender, EventArgs e)
        {
            List<LogicServer.Plugins.ForceTimer.TimerItem> timers = LogicServer.Plugins.ForceTimer.dbRequests.getThisMinuteTimers();
            if (timers == null) return;
            foreach (LogicServer.Plugins.ForceTimer.TimerItem t in timers)
            {
                try
                {
                    t.checkTimerOperation();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        

  
        /// <summary>
        /// Handles a change of the tunnel component's text: it parses a message, answers ForceTimer
        /// requests and writes any reply back into the same component.
        /// </summary>
        private void LogicDataTunnel_Change(object sender, ComponentChangeEventArgs ca)
        {
            
            // Get the content of the logicDataTunnel
            string value = ((EVEInfo)sender).getValueAsString();

            // IsNullOrWhiteSpace already covers the empty case, so blank text is skipped.
            if (!string.IsNullOrEmpty(value) && !string.IsNullOrWhiteSpace(value))
            {
                // Any exception from parsing, the database or the reply is swallowed here without
                // a log.
                try
                {



                    // A null result means the text did not parse, and it is then ignored.
                    LogicDataTunnelProtocol message = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(value, LogicDataTunnelProtocol.EVELogicID);
                    
                    LogicDataTunnelProtocol response = null;
                    

                    if (message != null)
                    {
                        // Only ForceTimer requests are served. A Response message, like the one
                        // this handler writes, fails this test and gets no reply.
                        if (message.command == ELogicDataTunnelCommandType.Request &&
                            message.plugin == ELogicDataTunnelPluginType.ForceTimer)
                        {

                            // Only which key is present matters. If both keys are present, "get"
                            // wins and "set" is ignored.
                            var data = msUPnPMessage.DecodeMessageParameters(message.parameters);


                            if (data.ContainsKey("get"))
                            {
                                // The reply is addressed back to message.senderID, with the same
                                // component reference and the timer list as JSON under "get".
                                List<ForceTimerModel> list = LogicServer.Plugins.ForceTimer.dbRequests.getAllTimersForCompoenentID(message.componentReference);

                                Dictionary<string, string> parms = new Dictionary<string, string>();
                                parms.Add("get", ForceTimerModel.ToJSON(list));

                                response = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.ForceTimer,
                                                                    ELogicDataTunnelCommandType.Response,
                                                                    LogicDataTunnelProtocol.EVELogicID,
                                                                    message.senderID,
                                                                    message.componentReference,
                                                                    parms);



                            }
                            else if (data.ContainsKey("set"))
                            {

                                // The "set" value is base64, decoded and then parsed as JSON. The
                                // list is passed to dbRequests for that component reference, and
                                // no reply is sent.
                                List<ForceTimerModel> set = ForceTimerModel.FromJSON(LogicDataTunnelProtocol.DecodeBase64(message.parameters["set"]));
                                LogicServer.Plugins.ForceTimer.dbRequests.setAllTimersForCompoenentID(message.componentReference, set);
                                
                            }
                            
                        }


                       
                    }

                    // If has response
                    if (response != null)
                    {
                        // If there is a logicDataTunnel
                        if (logicDataTunnel != null)
                        {
                            // The reply is serialized with ToString and written as the tunnel
                            // component's new value.
                            logicDataTunnel.updateValue(response.ToString());
                        }
                    }


                }
                catch (Exception) { }           
            }
        }

        /// <summary>
        /// Always uses "." as decimal separator and "," for grouping, whatever the current culture.
        /// </summary>
        private static readonly System.Globalization.NumberFormatInfo DecimalSeparatorFormat =
            new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };
    }


    /// <summary>
    /// Plugin entry point. It knows one component class and builds that component, with its switch,
    /// in Setup.
    /// </summary>
    public class Force_Timer_Plugin : PlugIn
    {
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component c = null;

            // A null or empty UID is replaced with a new GUID.
            if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();

            // Upper-casing makes the class match case-insensitive; cclass is stored in this
            // upper-case form.
            componentClass = componentClass.ToUpperInvariant();

            switch (componentClass)
            {
                case "FORCE_TIMER_BASE":
                    c = new Force_Timer_Base();
                    break;

            }

            // An unknown class skips setup and returns null.
            if (c != null)
            {
                c.init(this);
                c.parameters = par;
                c.plugin = this;
                c.name = componentName;
                c.uid = componentUID;
                c.cclass = componentClass;
            }

            return c;
        }

        public override string Setup(out ComponentList comp)
        {
            UID = "Force Timer Plugin";
            name = "ForceTimer";

            Component bn2;
            // A null UID here means each Setup call gives the component a fresh GUID.
            bn2 = newComponent("Force_Timer_Base", null, "Force_Timer_Base", "");
            componentList.Add(bn2);
            Component bn1;
            // The switch UID must match the one searched in updateInfo and
            // updateComponentFromLogic.
            bn1 = new GarvoTix.Components.Switch(this, "ForceTimerOnOff", "ForceTimerOnOff");
            bn2.subComponents.Add(bn1);

            comp = componentList;
            // start runs here, before Setup returns, so the config folder and database exist
            // before any editor or tunnel call.
            bn2.start();
            externalEditing = true;
            try
            {
                // If one read throws, the later properties are not read and keep their earlier
                // values.
                version = readPropertyFromJson("ForceTimer", "version");
                iconPath = readPropertyFromJson("ForceTimer", "icon");
                initScript = readPropertyFromJson("ForceTimer", "initscript");
                configScript = readPropertyFromJson("ForceTimer", "configscript");
            }
            catch
            {
                //If it fails, use default values, which are assigned above this
            }


            // Send XML back to Logic to request some plugin config options.
            return
            @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
        }

        /// <summary>
        /// Sets a UID that differs from the one Setup assigns; whichever of the two methods runs
        /// last decides the value.
        /// </summary>
        public override int Init()
        {
            base.Init();
            UID = "ForceTimer Plugin";
            name = "ForceTimer Plugin";

            return 0;
        }

        /// <summary>
        /// Returns 0 without doing any work; the timer work is driven by events.
        /// </summary>
        public override int Execute()
        {


            return 0;
        }



        /// <summary>
        /// Nothing is released here; it just returns 0.
        /// </summary>
        public override int Term()
        {
            return 0;
        }

        /// <summary>
        /// Returns a single plugin element with a title and a v attribute and no children.
        /// </summary>
        public override string GetXmlDescription()
        {
            string tagStart, tagEnd;
            tagStart = "<plugin title='ForceTimer Plugin' v='0.0.1'>";
            tagEnd = "</plugin>";

            string xml = tagStart;


            xml += tagEnd;
            return xml;
        }
    }



}
