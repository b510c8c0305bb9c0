/*
 * Manages load control: at start it reads the plugin's JSON config and opens a SQLite database in
 * plugins/LoadControl/config under the executable folder. Once all components are ready it waits
 * first for PowerMeter_Base and then for Load_Base to finish initialising. Each wait either sees
 * the init flag already set or subscribes to that component's InitComplete event. After both are
 * done, it builds one widgetFunction from the custom JSON of each component assigned to
 * "loadcontrol", then raises its own InitComplete. The LoadControlOnOff switch and the config's
 * pluginStatus are kept in step through updateComponentFromLogic and updateInfo, which also saves
 * the config.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using GarvoTix;
using Logic.Components.EVE;
using Newtonsoft.Json;
using PowerMeter_Plugin;
using SQLite;

namespace LoadControl_Plugin
{
    public class LoadControl_Base : EVESuperBase
    {
        public int parameterID = -1;
        public bool firstRequest = true;
        /// <summary>
        /// Shape of the JSON config; every field is a string, and pluginStatus is compared with
        /// "enabled" and "disabled" to drive the LoadControlOnOff switch.
        /// </summary>
        class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string  description = null;
            public string pluginStatus = null;
        }
        /// <summary>
        /// Built-in config handed to loadPluginConfig by start and getInfo; it starts the plugin as
        /// disabled.
        /// </summary>
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"LoadControl_Plugin\",\"pluginStatus\":\"disabled\"}";


        public SQLiteAsyncConnection db;
        private string sqliteDbFile;
        private PluginConfig pluginConfig;
        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };

        /// <summary>
        /// One entry per configured loadcontrol component, filled in startAfterAllLoaded and kept
        /// for the component's lifetime.
        /// </summary>
        private List<LoadControl.widgetFunction> widgets = new List<LoadControl.widgetFunction>();
        /// <summary>
        /// Makes startAfterComponentsReady run its body once, so the InitComplete handlers are
        /// attached only once.
        /// </summary>
        private bool alreadyStarted = false;


        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            this.name = "LoadControl_Base";
            this.company = "JALROVEX";
            this.originalUID = "LoadControl_Base";
        }

        public override int start()
        {
            basePath = GarvoTix.PlugIn.exeFolder();
			
			// For example, the database ends up at <exe
			// folder>/plugins/LoadControl/config/plugindb.sqlite.
			configFileFolder = Path.Combine(basePath, "plugins", "LoadControl", "config");
			// Fields are mapped by JSON name onto PluginConfig, and names that do not match are
			// ignored.
			pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));
            //------------------------------------------
            // Create Confinguration Folder if not exist
            //------------------------------------------
            if (!Directory.Exists(configFileFolder))
                Directory.CreateDirectory(configFileFolder);

            sqliteDbFile = Path.Combine(configFileFolder, "plugindb.sqlite");


            // A failed connection is only written to the console; db stays null and start still
            // returns 0.
            try
            {
                db = new SQLiteAsyncConnection(sqliteDbFile);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }

            return (0);
        }

        /// <summary>
        /// When all componesn are ready i can execute
        /// this dunction
        /// </summary>
        /// <param name="s"></param>
        /// <param name="e"></param>
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try
            {
                this.EVEdebug("LoadControl plugin Started", this);
                // The wait for the power meter and load components begins here, before the config
                // status is logged.
                this.startAfterComponentsReady();
                // E' richiesto un parametro di configurazione
                if (pluginConfig != null)
                    this.EVEdebug("Configuration loaded", this);
                else
                    this.EVEdebug("Configuration not found", this);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public override void updateComponentFromLogic(Component c)
        {
       
            // Only the LoadControlOnOff switch is handled, and values are compared
            // case-insensitively.
            if (c.uid == "LoadControlOnOff")
            {
                if(c.value.ToString().ToLower() == "true")
                {
                    pluginConfig.pluginStatus = "enabled";
                }
                // A value other than true or false leaves the status as it was, but the config is
                // still saved below.
                if(c.value.ToString().ToLower()=="false")
                {
                    pluginConfig.pluginStatus = "disabled";
                }
                // Routing through updateInfo keeps switch syncing and saving in one place; the
                // switch already matches the new status, so it is not updated again.
                updateInfo(Newtonsoft.Json.JsonConvert.SerializeObject(pluginConfig));
            }
        }

        public override string updateInfo(String json)
        {
            // Turns \" into " so that JSON arriving escaped inside a string can be parsed; this
            // unescaped text is also what gets saved.
            json = json.Replace("\\\"", "\"");
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);
            // Any status other than "disabled" counts as enabled and forces the switch to true.
            if (pluginConfig.pluginStatus == "disabled")
            {
                Component c = PlugIn.globalComponentList.searchUID("LoadControlOnOff");
                // The switch is updated only when its value differs from the status.
                if(c.value.ToString().ToLower() == "true")
                {
                    c.updateValue("false");
                }
            }
            else
            {
                Component c = PlugIn.globalComponentList.searchUID("LoadControlOnOff");
                if (c.value.ToString().ToLower() == "false")
                {
                    c.updateValue("true");
                }
            }
            // The received text is saved as-is rather than re-serialised, so any fields outside
            // PluginConfig are kept in the file.
            PlugIn.savePluginConfig(configFileFolder, json);
            this.EVEdebug("New configuration saved", this);
            return "";
        }

        public override string getInfo()
        {
            // Reads the stored config each time instead of returning the in-memory pluginConfig.
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }
        /// <summary>
        /// Does this component belong with me?
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private bool isMyComponent(Component c)
        {
            // Return true if we are interested in this component,
            // false if not
            return true;
        }

        /// <summary>
        /// When all componets are load I can execute the code
        /// </summary>
        public override void startAfterComponentsReady()
        {
            if (this.alreadyStarted)
                return;
            this.alreadyStarted = true;
            
            // Without a PowerMeter_Base the chain stops here. The handler covers a power meter
            // that finishes later, and the flag check covers one that has already finished.
            PowerMeter_Base powerMeter = (PowerMeter_Base)PlugIn.globalComponentList.searchOriginalUID("PowerMeter_Base");
            if (powerMeter != null)
            {
                powerMeter.InitComplete += this.C_InitComplete;
            }
           if(powerMeter != null && powerMeter.initCompleted)
            {
                this.startAfterPowerMeterAreAllLoaded();
            }
        }
        /// <summary>
        /// When all componets are load I can execute the code
        /// </summary>
        public void startAfterPowerMeterAreAllLoaded()
        {
            // Same pattern as for the power meter, one step further down the chain.
            Load_Plugin.load_Base load = (Load_Plugin.load_Base)PlugIn.globalComponentList.searchOriginalUID("Load_Base");
            if (load != null)
            {
                load.InitComplete += this.loadInitComlete;
            }
            if (load != null && load.initCompleted)
            {
                this.startAfterAllLoaded();
            }
        }
        /// <summary>
        /// This function is called when all component are load
        /// </summary>
        /// <param name="s"></param>
        /// <param name="e"></param>
        private void C_InitComplete(object sender, EventArgs e)
        {
            this.startAfterPowerMeterAreAllLoaded();
        }

        private void loadInitComlete(object sender, EventArgs e)
        {
            this.startAfterAllLoaded();
        }
        /// <summary>
        /// This function is called when all component are load
        /// </summary>
        public void startAfterAllLoaded()
        {
            // Only components that the component list marks for the "loadcontrol" plugin are
            // turned into widgets.
            List<Component> listOfCorrectComponent = GarvoTix.PlugIn.globalComponentList.findComponentsForSpecificPlugin("loadcontrol");
            foreach (Component c in listOfCorrectComponent)
            {
                var cc = c.customData;
                try
                {
                    // Empty or null customData parses to null, and that component is skipped.
                    dynamic objCustomdata = JsonConvert.DeserializeObject(cc);
                    if (objCustomdata != null)
                    {
                        LoadControl.widgetFunction wf = new LoadControl.widgetFunction();
                        wf.baseObject = this;
                        wf.mainComponent = (EVEInfo)c;
                        // A component is skipped when enableComponent is exactly "false" or when
                        // it has no consumption meter ("None").
                        string enableComponent = (string)objCustomdata["enableComponent"];
                        if (enableComponent == "false")
                            continue;
                        string consumptionmeter = (string)objCustomdata["consumptionmeter"];
                        if (consumptionmeter == "None")
                            continue;
                        string maxpowerthreshold = (string)objCustomdata["maxpowerthreshold"];
                        string customizablemaxthreshold = (string)objCustomdata["customizablemaxthreshold"];
                        string shutoffdelay = (string)objCustomdata["shutoffdelay"];
                        string powerondelay = (string)objCustomdata["powerondelay"];
                        string disable = (string)objCustomdata["disable"];
                        string loads = (string)objCustomdata["loads"];
                        // Linked components are given as parameter ids and resolved here, with
                        // "None" meaning no link. The threshold, the delays and the loads list are
                        // passed on as raw strings for widgetFunction to interpret.
                        if (consumptionmeter != "None") wf.consumptionmeter = Logic.Components.EVE.EVESuperBase.searchByParameterId(consumptionmeter);
                        if (customizablemaxthreshold != "None") wf.customizablemaxthreshold = Logic.Components.EVE.EVESuperBase.searchByParameterId(customizablemaxthreshold);
                        if (disable != "None") wf.disable = Logic.Components.EVE.EVESuperBase.searchByParameterId(disable);
                        wf.maxpowerthreshold = maxpowerthreshold;
                        wf.shutoffdelay = shutoffdelay;
                        wf.powerondelay = powerondelay;
                        wf.loadsString = loads;

                        // Runs only after every field is set, and before the widget is stored.
                        wf.configure();

                        this.widgets.Add(wf);

                    }
                }
                catch
                {
                    // A bad key, a bad cast or a configure failure drops only this component; the
                    // loop goes on with the next one.
                    this.EVEdebug("Error checking input parameters");
                }
            }
            // Raised even when no widgets were built, so components waiting on this one can go on.
            this.OnInitComplete();
        }
    }
}
