/*
 * Runs the Onvif plugin component. It keeps an on/off status in a JSON config file and mirrors
 * that status to the OnvifOnOff switch. It also answers camera requests that arrive as JSON
 * messages on the shared EVEInfo tunnel component. start sets the config folder, loads the config
 * and opens the SQLite file. After components are ready, startAfterComponentsReady subscribes
 * LogicDataTunnel_Change to the tunnel once. That handler accepts only Onvif Request messages sent
 * by the EVE manager. For "getcameras" it runs a fresh discovery and posts each found camera back
 * on the tunnel; for "profiles" it queries one camera and posts its profiles back.
 */
using System;
using System.Collections.Generic;
using Logic.Components.EVE;
using GarvoTix;
using System.IO;
using System.Reflection;
using System.Timers;
using System.Globalization;
using GarvoTix.Components;
using Newtonsoft.Json;

namespace Onvif_Plugin
{
    public class Onvif_Base : EVESuperBase
    {
        public int parameterID = -1;
        public bool firstRequest = true;
        /// <summary>
        /// Passed as the default to loadPluginConfig in both start and getInfo; its pluginStatus is
        /// "disabled".
        /// </summary>
        private string defaultConfig = "{" +
                                        "\"configFileVersion\":\"1.0\"," +
                                        "\"error\":0," +
                                        "\"description\":\"Onvif_Plugin\"," +
                                        "\"pluginStatus\":\"disabled\"" +
                                        "}";
        /// <summary>
        /// At most one discovery run is held here, and a new "getcameras" request replaces it.
        /// </summary>
        private msOnvifDiscovery _onvifDiscovery = null;

        public SQLite.SQLiteAsyncConnection db;
        private string sqliteDbFile;

        /// <summary>
        /// Field names match the keys of the JSON config, so JsonConvert can map the file onto this
        /// class in both directions.
        /// </summary>
        private class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
        }

        private PluginConfig pluginConfig;

        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            this.name = "Onvif_Base";
            this.company = "JALROVEX";
            this.originalUID = "Onvif_Base";
        }
        /// <summary>
        /// Called from the plugin's Setup. It resolves plugins/Onvif/config under the executable
        /// folder and loads the stored JSON into pluginConfig. It then makes sure the folder exists
        /// and opens plugindb.sqlite inside it. A failed connection is only printed to the console,
        /// and start still returns 0.
        /// </summary>
        public override int start()
        {
            // In the plugin you can use a virtual path to load and save the files
            // that return the folder where the plugin is installed. For the Plugin
            // started in Logic.exe I have this BasePath
            ((GarvoTix.ComponentBase)this).basePath = GarvoTix.PlugIn.exeFolder();
            // then I assign to configFileFolder, inherited from ComponentBase, the
            // basePath subdirectories which I will load and save the config files.
            // For Logic engine there is this uses
            configFileFolder = System.IO.Path.Combine(((GarvoTix.ComponentBase)this).basePath, "plugins", "Onvif", "config");
            ////////////////////////////////// JSON config. Load from file and convert in class.
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(GarvoTix.PlugIn.loadPluginConfig(configFileFolder, defaultConfig));
           
            if (!Directory.Exists(configFileFolder))
                Directory.CreateDirectory(configFileFolder);
            
            sqliteDbFile = Path.Combine(configFileFolder, "plugindb.sqlite");
            try
            {
                db = new SQLite.SQLiteAsyncConnection(sqliteDbFile, false);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            return 0;
        }
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            // When all components are created in the plugin this message is sent
            // with EVEdebug() you can write on the log file that will be
            //saved in the default Logic Engine dir under Logs directory
            //can write in debug mode only. Otherwise you must use Console.WriteLine()
            //which print in the ijnterface console textarea
            try
            {
                // EVEdebug output goes to the Logic Engine log only in debug mode, as the comment
                // above explains; any exception in this block is only printed to the console.
                this.EVEdebug("Onvif plugin Started", this);


                // Guarded by alreadyStarted, so repeated ready notifications do not subscribe the
                // tunnel handler twice.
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

        /// <summary>
        /// Only the OnvifOnOff switch is handled. A value of "true" or "false" in any letter case
        /// sets pluginStatus; any other value leaves it unchanged, but the config is still re-saved
        /// through updateInfo.
        /// </summary>
        public override void updateComponentFromLogic(Component c)
        {
            if(c.uid == "OnvifOnOff")
            {
                if(c.value.ToString().ToLower() == "true")
                {
                    pluginConfig.pluginStatus = "enabled";
                }

                if (c.value.ToString().ToLower() == "false")
                {
                    pluginConfig.pluginStatus = "disabled";
                }
                updateInfo(JsonConvert.SerializeObject(pluginConfig));
            }

        }

        /// <summary>
        /// Unescapes quotes, parses the JSON into pluginConfig and drives the switch from it.
        /// "disabled" forces the switch to false; any other status, including a missing one, forces
        /// it to true. The switch is written only when its value differs. The method then saves the
        /// JSON and returns an empty string.
        /// </summary>
        public override string updateInfo(string json)
        {
            // Example: the escaped text {\"pluginStatus\":\"enabled\"} becomes
            // {"pluginStatus":"enabled"} before parsing.
            json = json.Replace("\\\"", "\"");

            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);
            if (pluginConfig.pluginStatus == "disabled")
            {
                Component c = PlugIn.globalComponentList.searchUID("OnvifOnOff");
                if (c.value.ToString().ToLower() == "true")
                {
                    c.updateValue("false");
                }
                
            }
            else
            {
                Component c = PlugIn.globalComponentList.searchUID("OnvifOnOff");
                if (c.value.ToString().ToLower() == "false")
                {
                    c.updateValue("true");
                }
            }

            // The unescaped input string is stored as received, not a re-serialized pluginConfig,
            // so keys outside PluginConfig are kept in the file.
            PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);

            return "";
        }

        /// <summary>
        /// Reads the file again rather than returning the in-memory pluginConfig.
        /// </summary>
        public override string getInfo()
        {
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }

        public override void addedComponentFromLogic(Component c)
        {

        }

        bool alreadyStarted = false;

        public override void startAfterComponentsReady()
        {
            if (alreadyStarted)
            {
                return;
            }
            alreadyStarted = true;
            
            // Get The eve Base UID
            EVEInfo ev = (EVEInfo)PlugIn.globalComponentList.searchUID("EVEInfo999998");

            // If the tunnel component is missing, no camera requests are ever handled, but
            // initialisation still completes below.
            if (ev != null)
            {
                //when datamore componente get a change we receive a event
                ev.Change += new GarvoTix.Component.ChangingHandler(LogicDataTunnel_Change);
            }

            OnInitComplete();
        }

        public Onvif_Base()
        {
        }
        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };

        /// <summary>
        /// Reads the tunnel component's current string value. This handler writes its replies to
        /// the same component, so those replies come back through this event. They are dropped by
        /// the Request and EVE-manager checks below. Any exception while handling a message is
        /// swallowed.
        /// </summary>
        void LogicDataTunnel_Change(object sender, ComponentChangeEventArgs ca)
        {
            var tunnelMessage = ((EVEInfo)sender).getValueAsString();

            // IsNullOrWhiteSpace already covers the empty case, so blank or whitespace-only values
            // end handling here.
            if (string.IsNullOrEmpty(tunnelMessage) || string.IsNullOrWhiteSpace(tunnelMessage))
            {
                return;
            }

            try
            {
                //make a Logic object with json messag string...
                LogicDataTunnelProtocol logicDataTunnelProtocol = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(tunnelMessage, LogicDataTunnelProtocol.EVELogicID);
                
                if (logicDataTunnelProtocol != null)
                {
                    //check that the call come from EVE manager
                    if(logicDataTunnelProtocol.command == ELogicDataTunnelCommandType.Request && 
                        logicDataTunnelProtocol.plugin == ELogicDataTunnelPluginType.Onvif &&
                        logicDataTunnelProtocol.senderID == LogicDataTunnelProtocol.EVEManagerID)
                    {
                        // A "getcameras" request takes priority over "profiles" if a message
                        // carries both keys.
                        if (logicDataTunnelProtocol.parameters.ContainsKey("getcameras"))
                        {
                            if (_onvifDiscovery != null)
                            {
                                // onMessage is detached before stopping, so the old run cannot
                                // post more cameras after it is replaced.
                                _onvifDiscovery.onMessage = null;
                                _onvifDiscovery.Stop();
                                _onvifDiscovery = null;
                            }
                            // Always true at this point, because the block above clears any
                            // previous run.
                            if (_onvifDiscovery == null)
                            {
                                _onvifDiscovery = new msOnvifDiscovery(1000);
                                //Поиск камер в сети. При нахождении, отсылает строку, что бы ее затем добавить в виджет выбора камер.
                                _onvifDiscovery.onMessage += new DiscoveryEvent(
                                              delegate(string message)
                                              {
                                                  var _s = new Dictionary<string, string>();
                                                  _s.Add("camera", message);
                                                  // Each discovered camera string goes under the key
                                                  // "camera" in its own Response message. That message
                                                  // is written onto the tunnel component, one message
                                                  // per camera.
                                                  LogicDataTunnelProtocol logicDataTunnelProtocolGet = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.Onvif, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, LogicDataTunnelProtocol.EVEManagerID, LogicDataTunnelProtocol.EVEBroadcastID, _s);

                                                  if (logicDataTunnelProtocolGet != null)
                                                  {
                                                      ((EVEInfo)sender).updateValue(logicDataTunnelProtocolGet.ToString());
                                                  }

                                                  Console.WriteLine("[OnvifBase][NewCamera][" + message + "]");
                                              });
                                // Запускаем поиск
                                _onvifDiscovery.Start();
                            }
                        }
                        //Если получили текст с профилями камер, то отсылаем его обратно для заполнения краткой сводной информации о камерах.
                        else if (logicDataTunnelProtocol.parameters.ContainsKey("profiles"))
                        {
                            // All three keys are required; if any is missing, the request gets no
                            // reply at all.
                            if (logicDataTunnelProtocol.parameters.ContainsKey("username") && logicDataTunnelProtocol.parameters.ContainsKey("password") && logicDataTunnelProtocol.parameters.ContainsKey("ip"))
                            {
                                // The ip, username and password values arrive Base64-encoded and
                                // are decoded before use.
                                msOnvifCamera camera = new msOnvifCamera("", LogicDataTunnelProtocol.DecodeBase64(logicDataTunnelProtocol.parameters["ip"]));
                                camera.InitUsernamePassword(LogicDataTunnelProtocol.DecodeBase64(logicDataTunnelProtocol.parameters["username"]), LogicDataTunnelProtocol.DecodeBase64(logicDataTunnelProtocol.parameters["password"]));
                                string profiles = "";
                                try
                                {
                                    // Any exception from GetProfiles leaves profiles empty, so the
                                    // caller receives the error JSON below instead.
                                    profiles = camera.GetProfiles();
                                } catch { }
                                if(string.IsNullOrEmpty(profiles))
                                {
                                    profiles = "{\"onvif_message\":\"error\"}";
                                }
                                var _s = new Dictionary<string, string>();
                                _s.Add("profiles", profiles);
                                // The profiles text, or the error JSON, is sent back under the key
                                // "profiles" in the same Response format used for cameras.
                                LogicDataTunnelProtocol logicDataTunnelProtocolGet = new LogicDataTunnelProtocol(ELogicDataTunnelPluginType.Onvif, ELogicDataTunnelCommandType.Response, LogicDataTunnelProtocol.EVELogicID, LogicDataTunnelProtocol.EVEManagerID, LogicDataTunnelProtocol.EVEBroadcastID, _s);

                                if (logicDataTunnelProtocolGet != null)
                                {
                                    ((EVEInfo)sender).updateValue(logicDataTunnelProtocolGet.ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

    }

}
