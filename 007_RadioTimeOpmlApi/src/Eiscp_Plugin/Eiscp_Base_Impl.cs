/*
 * Gathers the components that are found for the "eiscp" plugin, groups them into one device model
 * per ip and port, and initialises each device once components are ready. Eiscp_Plugin.Setup
 * creates the Eiscp_Base component with an EiscpOnOff switch child and calls start. start loads
 * the JSON plugin configuration and opens a SQLite database in the plugin's config folder.
 * EVEcomponentsReady later runs startAfterComponentsReady, which is guarded to run only once. The
 * EiscpOnOff switch and the configuration's pluginStatus are kept in step through
 * updateComponentFromLogic and updateInfo, and both of these rewrite the config file.
 */
using GarvoTix;
using System;
using Logic.Components.EVE;
using Logic.Components;
using System.Diagnostics;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Reflection;
using System.Timers;
using Newtonsoft.Json;
using System.IO;
using System.Net.Http;
using System.Globalization;

using fastJSON;
using Logic.Hardware.deviceFramework;

namespace Eiscp_Plugin
{
    public class Eiscp_Base : EVESuperBase
    {
        public int parameterID = -1;
        public SQLite.SQLiteAsyncConnection db;
        public bool firstRequest = true;
        string sqliteDbFile;
        /// <summary>
        /// Shape of the plugin's JSON config file; field names must match the JSON keys for
        /// JsonConvert to fill them, and keys with no matching field are ignored on parsing.
        /// </summary>
        class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;   //can be "enabled" or "disabled"
                                                  
		}

        static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };


        /// <summary>
        /// Passed to PlugIn.loadPluginConfig together with the config folder in start and getInfo;
        /// it sets pluginStatus to disabled.
        /// </summary>
        private string defaultConfig =
           "{" +
               "\"configFileVersion\":\"1.0\"," +
               "\"error\":0," +
               "\"description\":\"Eiscp_Plugin\"," +
               "\"pluginStatus\":\"disabled\"" +

           "}";

        PluginConfig pluginConfig;

        /// <summary>
        /// Device models keyed by ip + "_" + port, e.g. ip "h" and port 10 give "h_10", so every
        /// component naming the same endpoint lands on one model.
        /// </summary>
        Dictionary<string,msEISCPDeviceModel> devices = new Dictionary<string,msEISCPDeviceModel>();
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "Eiscp_Base";
            company = "JALROVEX";
            originalUID = "Eiscp_Base";
        }

        /// <summary>
        /// Builds the config path as the exe folder plus plugins/Eiscp/config, then reads and
        /// parses the config and makes sure the folder exists. It then opens plugindb.sqlite there.
        /// A failure to open the database is only printed, leaving db null, and the method still
        /// returns 0.
        /// </summary>
        public override int start()
        {
            basePath = GarvoTix.PlugIn.exeFolder();
            configFileFolder = Path.Combine(basePath, "plugins", "Eiscp", "config");
            String data = PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
            // Malformed JSON makes this throw out of start before the folder and database are set
            // up.
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(data);

            if (!Directory.Exists(configFileFolder))
                Directory.CreateDirectory(configFileFolder);
            this.sqliteDbFile = Path.Combine(configFileFolder, "plugindb.sqlite");

            try
            {
                this.db = new SQLite.SQLiteAsyncConnection(this.sqliteDbFile);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }

            return 0;
        }

        /// <summary>
        /// Set by startAfterComponentsReady so device discovery and Init run only once, even if
        /// components-ready is signalled again.
        /// </summary>
        private bool alreadyStarted = false;

        /// <summary>
        /// Exceptions from device discovery or initialisation are printed here rather than
        /// propagated; the config message reports whether start managed to parse a configuration.
        /// </summary>
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try
            {
                EVEdebug("Eiscp plugin Started", this);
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
        /// Only the EiscpOnOff switch is handled. A value of true or false, in any letter case,
        /// sets pluginStatus. Any other value leaves the status unchanged, but the config is still
        /// serialised and passed through updateInfo, which saves it again and resyncs the switch.
        /// </summary>
        public override void updateComponentFromLogic(Component c)
        {
            if (c.uid == "EiscpOnOff")
            {
                if (c.value.ToString().ToLower() == "true")
                {
                    pluginConfig.pluginStatus = "enabled";
                }
                if (c.value.ToString().ToLower() == "false")
                {
                    pluginConfig.pluginStatus = "disabled";
                }

                //write the file
                this.updateInfo(JsonConvert.SerializeObject(pluginConfig));
            }

        }

        /// <summary>
        /// Takes config JSON, either from the switch handler or from outside, removes the backslash
        /// escaping from quotes, and parses it. It then pushes the resulting status onto the
        /// EiscpOnOff switch, saves the cleaned text and returns an empty string. Any status other
        /// than disabled counts as enabled. The switch is updated only when its value differs, so a
        /// call that starts from the switch does not write the same value back.
        /// </summary>
        public override string updateInfo(string json)
        {
            //clean the Json, in particular in every point inside we will find a \" character and this is not what we need to manipulate the json
            json = json.Replace("\\\"", "\"");

            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);
            if (pluginConfig.pluginStatus == "disabled")
            {
                // Looks up the EiscpOnOff switch that Setup added as a sub-component of the base
                // component.
                Component c = PlugIn.globalComponentList.searchUID("EiscpOnOff");
                if (c.value.ToString().ToLower() == "true")
                {
                    c.updateValue("false");
                }
            }
            else
            {
                Component c = PlugIn.globalComponentList.searchUID("EiscpOnOff");
                if (c.value.ToString().ToLower() == "false")
                {
                    c.updateValue("true");
                }
            }


            // The text saved is the unescaped JSON as received, not a reserialisation of
            // pluginConfig, so fields outside PluginConfig stay in the file.
            PlugIn.savePluginConfig(configFileFolder, json);

            EVEdebug("New configuration saved", this);
            return "";
        }

        /// <summary>
        /// Reads the config file again on every call rather than returning the in-memory
        /// pluginConfig.
        /// </summary>
        public override string getInfo()
        {
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }


        /*********************************************************************/
        public override void addedComponentFromLogic(Component c)
        {
        }

        /*********************************************************************/
        public override void startAfterComponentsReady()
        {
            // A second call returns at once; the flag is set before the work, so a discovery that
            // fails part way is not retried.
            if (alreadyStarted) return;

            alreadyStarted = true;

            try
            {
                // Each component found for "eiscp" must carry a JSON object with ip, port and
                // type, e.g. {"ip":"h","port":10,"type":"volume"}. Components missing a key, with
                // an empty ip or type, or with a port of 0 or less are skipped.
                List<Component> l = PlugIn.globalComponentList.findComponentsByUserDataPlugin("eiscp");
                foreach (Component c in l)
                {
                    try
                    {
                        string data = c.userData;

                        if (!string.IsNullOrEmpty(data))
                        {
                            Dictionary<string, object> json = fastJSON.JSON.Parse(data) as Dictionary<string, object>;
                            if(json != null)
                            {
                                if(json.ContainsKey("ip") && json.ContainsKey("port") && json.ContainsKey("type"))
                                {
                                    string ip = json["ip"].ToString();
                                    // int.Parse throws on a non-integer port; the per-component
                                    // catch below logs this, and the loop moves on to the next
                                    // component.
                                    int port = int.Parse(json["port"].ToString());
                                    string type = json["type"].ToString();

                                    if(!string.IsNullOrEmpty(ip) && port > 0 && !string.IsNullOrEmpty(type))
                                    {
                                        // An existing model for this endpoint just gains another
                                        // role; otherwise a new model is built, filled the same
                                        // way and added.
                                        if(devices.ContainsKey(ip + "_" + port))
                                        {
                                            msEISCPDeviceModel device = devices[ip + "_" + port];
                                            // type is matched case-insensitively to a role on the
                                            // device. An unknown type matches no case and is
                                            // ignored. A component of the wrong class makes the
                                            // cast throw, which is caught and logged for that
                                            // component.
                                            switch (type.ToLower())
                                            {
                                                case "onoff":
                                                    device.OnOff = (EVESwitch)c;
                                                    break;
                                                case "volume":
                                                    device.Volume = (EVESlider)c;
                                                    break;
                                                case "mute":
                                                    device.Mute = (EVESwitch)c;
                                                    break;
                                                case "sources":
                                                    device.Sources = (EVEByte)c;
                                                    break;
                                                case "playpauseusb":
                                                    device.PlayPauseUsb = (EVEVRScene)c;
                                                    break;
                                                case "prevusb":
                                                    device.PrevUsb = (EVEVRScene)c;
                                                    break;
                                                case "nextusb":
                                                    device.NextUsb = (EVEVRScene)c;
                                                    break;
                                                case "repeatshuffleusb":
                                                    device.RepeatShuffle = (EVEVRScene)c;
                                                    break;
                                                case "listeningmode":
                                                    device.ListeningMode = (EVEByte)c;
                                                    break;
                                                case "tunerfm":
                                                    device.TunerFM = (EVETuner)c;
                                                    break;
                                                case "tuneram":
                                                    device.TunerAM = (EVETuner)c;
                                                    break;
                                                case "navup":
                                                    device.NavUp = (EVEVRScene)c;
                                                    break;
                                                case "navdown":
                                                    device.NavDown = (EVEVRScene)c;
                                                    break;
                                                case "navleft":
                                                    device.NavLeft = (EVEVRScene)c;
                                                    break;
                                                case "navright":
                                                    device.NavRight = (EVEVRScene)c;
                                                    break;
                                                case "naventer":
                                                    device.NavEnter = (EVEVRScene)c;
                                                    break;
                                                case "navexit":
                                                    device.NavExit = (EVEVRScene)c;
                                                    break;
                                                case "navquick":
                                                    device.NavQuick = (EVEVRScene)c;
                                                    break;
                                                case "navhome":
                                                    device.NavHome = (EVEVRScene)c;
                                                    break;
                                                case "savepreset":
                                                    device.SavePreset = (EVEVRScene)c;
                                                    break;
                                                case "loadpreset":
                                                    device.LoadPreset = (EVEVRScene)c;
                                                    break;
                                                case "presetnumber":
                                                    device.PresetNumber = (EVETuner)c;
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            // The new model is added only after its role is
                                            // assigned, so if the cast throws nothing is stored,
                                            // and a later component for the same endpoint starts a
                                            // fresh model.
                                            msEISCPDeviceModel device = new msEISCPDeviceModel(ip, port, "");
                                            switch (type.ToLower())
                                            {
                                                case "onoff":
                                                    device.OnOff = (EVESwitch)c;
                                                    break;
                                                case "volume":
                                                    device.Volume = (EVESlider)c;
                                                    break;
                                                case "mute":
                                                    device.Mute = (EVESwitch)c;
                                                    break;
                                                case "sources":
                                                    device.Sources = (EVEByte)c;
                                                    break;
                                                case "playpauseusb":
                                                    device.PlayPauseUsb = (EVEVRScene)c;
                                                    break;
                                                case "prevusb":
                                                    device.PrevUsb = (EVEVRScene)c;
                                                    break;
                                                case "nextusb":
                                                    device.NextUsb = (EVEVRScene)c;
                                                    break;
                                                case "repeatshuffleusb":
                                                    device.RepeatShuffle = (EVEVRScene)c;
                                                    break;
                                                case "listeningmode":
                                                    device.ListeningMode = (EVEByte)c;
                                                    break;
                                                case "tunerfm":
                                                    device.TunerFM = (EVETuner)c;
                                                    break;
                                                case "tuneram":
                                                    device.TunerAM = (EVETuner)c;
                                                    break;
                                                case "navup":
                                                    device.NavUp = (EVEVRScene)c;
                                                    break;
                                                case "navdown":
                                                    device.NavDown = (EVEVRScene)c;
                                                    break;
                                                case "navleft":
                                                    device.NavLeft = (EVEVRScene)c;
                                                    break;
                                                case "navright":
                                                    device.NavRight = (EVEVRScene)c;
                                                    break;
                                                case "naventer":
                                                    device.NavEnter = (EVEVRScene)c;
                                                    break;
                                                case "navexit":
                                                    device.NavExit = (EVEVRScene)c;
                                                    break;
                                                case "navquick":
                                                    device.NavQuick = (EVEVRScene)c;
                                                    break;
                                                case "navhome":
                                                    device.NavHome = (EVEVRScene)c;
                                                    break;
                                                case "savepreset":
                                                    device.SavePreset = (EVEVRScene)c;
                                                    break;
                                                case "loadpreset":
                                                    device.LoadPreset = (EVEVRScene)c;
                                                    break;
                                                case "presetnumber":
                                                    device.PresetNumber = (EVETuner)c;
                                                    break;
                                            }

                                            this.devices.Add(ip + "_" + port, device);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors for one component are reported, and the loop carries on with the
                        // rest.
                        Console.WriteLine("Error on parsin userData json in eiscp plugin");
                   }

                               
                }
            }
            catch (Exception ex)
            {
                // Catches failures of the lookup itself; devices built so far are still
                // initialised below.
                EVEdebug("Error checking input parameters");
            }

            // Init runs for each device only after all components are attached, so each model sees
            // its full set of roles.
            foreach (msEISCPDeviceModel device in this.devices.Values)
            {
                device.Init();
            }

            // Signals completion even when no devices were found or discovery failed.
            this.OnInitComplete();
        }

    }



    /// <summary>
    /// Plugin entry type: it creates Eiscp_Base components and sets up the plugin's base component
    /// with its EiscpOnOff switch.
    /// </summary>
    public class Eiscp_Plugin : PlugIn
    {
        /// <summary>
        /// Component class names are compared in upper case, so "Eiscp_Base" and "EISCP_BASE" both
        /// build an Eiscp_Base; any other class yields null. A null or empty uid is replaced by a
        /// new GUID, and the uppercased class is what gets stored in cclass.
        /// </summary>
        public override Component newComponent(string componentClass, string componentUID = "",
                                        string componentName = "", string par = "")
        {
            Component c = null;

            if (componentUID == null || componentUID == "")
                componentUID = Guid.NewGuid().ToString();

            componentClass = componentClass.ToUpperInvariant();

            switch (componentClass)
            {
                case ("EISCP_BASE"):
                    c = new Eiscp_Base();
                    break;
            }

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

        /// <summary>
        /// Creates the base component and attaches the EiscpOnOff switch that
        /// updateComponentFromLogic and updateInfo look up. It hands the list back through comp and
        /// then calls start, which loads the config and opens the database. Missing version, icon
        /// or script entries are absorbed by the empty catch. The returned XML is a fixed string.
        /// </summary>
        public override string Setup(out ComponentList comp)
        {
            UID = "Eiscp Plugin";
            name = "Eiscp";

            Component c = this.newComponent("Eiscp_Base", null, "Eiscp_Base", "");
            this.componentList.Add(c);

            Component onoff = new GarvoTix.Components.Switch(this, "EiscpOnOff", "EiscpOnOff");
            c.subComponents.Add(onoff);

            comp = componentList;

            c.start();

            externalEditing = true;
            try
            {
                version = readPropertyFromJson("Eiscp", "version");
                iconPath = readPropertyFromJson("Eiscp", "icon");

                initScript = readPropertyFromJson("Eiscp", "initscript");
                configScript = readPropertyFromJson("Eiscp", "configscript");
            }
            catch { }

            return 
            @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";

        }


        public override int Init()
        {
            base.Init();
            this.UID = "Eiscp Plugin";
            this.name = "Eiscp Plugin";

            return (0);
        }

        /// <summary>
        /// Execute and Term do no work and report 0.
        /// </summary>
        public override int Execute()
        {

            return (0);
        }

        public override int Term()
        {

            return (0);
        }


        /// <summary>
        /// Returns a fixed plugin element with title and version attributes and no children.
        /// </summary>
        public override string GetXmlDescription()
        {
            string retVal = "<plugin title='Eiscp Plugin' v='0.0.1'>";

            retVal += "</plugin>";

            return retVal;
        }

    }



}
