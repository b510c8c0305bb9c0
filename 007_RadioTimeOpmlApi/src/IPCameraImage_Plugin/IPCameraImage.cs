/*
 * Hosts the IPCameraImage plugin. The plugin class works like the EmailSend one: Setup creates one
 * IPCameraImage_Base with an on/off switch and starts it. IPCameraImage_Base keeps a small JSON
 * config whose pluginStatus stays in step with the switch. start loads the config from disk,
 * falling back to a built-in default. When the host reports its components ready,
 * startAfterComponentsReady builds one widgetFunction per component registered for this plugin,
 * using the "imagepath" in that component's custom data. Switch changes flow through
 * updateComponentFromLogic into updateInfo, which mirrors the status back onto the switch and
 * saves the JSON.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using GarvoTix;

namespace IPCameraImage_Plugin
{
    public class IPCameraImage_Plugin : GarvoTix.PlugIn
    {

        public override GarvoTix.Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            GarvoTix.Component newCmp = null;
            // A null or empty UID becomes a new GUID. Upper-casing the class name makes
            // "IPCameraImage_Base" match the case below.
            if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();

            componentClass = componentClass.ToUpperInvariant();
            switch (componentClass)
            {
                case "IPCAMERAIMAGE_BASE":
                    newCmp = new IPCameraImage_Base();
                    break;
            }
            if (newCmp != null)
            {
                newCmp.init(this);
                newCmp.parameters = par;
                newCmp.plugin = this;
                newCmp.name = componentName;
                newCmp.uid = componentUID;
                newCmp.cclass = componentClass;
            }
            return newCmp;
        }

        public override string Setup(out GarvoTix.ComponentList comp)
        {
            // general properties of the plugin
            UID = "IPCameraImage Plugin";
            name = "IPCameraImage";

            // creation of the base component for the current plugin
            // this will be our only component, which can insert additional switches, displays, scripts inside him
            // the additional components are unmovable and we the right-click popmenu is disabled
            GarvoTix.Component super;
            // Passing null as the UID gives the base component a generated GUID.
            super = newComponent("IPCameraImage_Base", null, "IPCameraImage_Base", "");
            componentList.Add(super);

            // configuration of the main switch
            GarvoTix.Component mainSwitch;
            mainSwitch = new GarvoTix.Components.Switch(this, "IPCameraImageOnOff", "IPCameraImageOnOff");
            super.subComponents.Add(mainSwitch);

            comp = componentList;

            // start of the main component
            super.start();

            externalEditing = true;

            //version
            try
            {
                // A failure here is swallowed. Settings read before it keep their new values.
                version = PlugIn.readPropertyFromJson("IPCameraImage", "version");
                iconPath = PlugIn.readPropertyFromJson("IPCameraImage", "icon");
                initScript = PlugIn.readPropertyFromJson("IPCameraImage", "initscript");
                configScript = PlugIn.readPropertyFromJson("IPCameraImage", "configscript");
            }
            catch { }


            return @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
        }

        public override int Init()
        {
            base.Init();

            // Init sets name to "IPCameraImage Plugin", overriding Setup's "IPCameraImage" if it
            // runs later.
            UID = "IPCameraImage Plugin";
            name = "IPCameraImage Plugin";
            return 0;
        }

        public override int Execute()
        {
            return 0;
        }

        public override int Term()
        {
            return 0;
        }

        public override string GetXmlDescription()
        {
            string xml = @"<plugin title='IPCameraImage Plugin' v='0.0.1'>";
            xml += "</plugin>";
            return xml;
        }
    }

    public class IPCameraImage_Base : Logic.Components.EVE.EVESuperBase
    {
        public int parameterID = -1;
        public bool firstRequest = true;
        /// <summary>
        /// Config used when nothing is stored yet. The plugin starts out disabled.
        /// </summary>
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"IPCameraImage_Plugin\",\"pluginStatus\":\"disabled\"}";
        private static readonly NumberFormatInfo DecimalSeparatorFormat =
        new NumberFormatInfo()
        {
            NumberDecimalSeparator = ".",
            NumberGroupSeparator = ","
        };

        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "IPCameraImage_Base";
            company = "JALROVEX";
            originalUID = "IPCameraImage_Base";

        }

        /// <summary>
        /// Mirrors the stored config JSON. Every field is a string, and updateInfo and
        /// updateComponentFromLogic read and write pluginStatus.
        /// </summary>
        class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;            
        }

        private PluginConfig pluginConfig;
        /// <summary>
        /// Holds one entry per camera widget, filled by startAfterComponentsReady.
        /// </summary>
        public List<IPCameraImage.widgetFunction> widgets = new List<IPCameraImage.widgetFunction>();


        /// <summary>
        /// Sets configFileFolder, which updateInfo and getInfo depend on, so this must run before
        /// them. The config is loaded before the folder is created, with defaultConfig passed as
        /// the fallback.
        /// </summary>
        public override int start()
        {
            #region READ PLUGIN CONFIGURATION
            // Set basePath variable (Logic installation folder)
            basePath = GarvoTix.PlugIn.exeFolder();
            // Set configFileFolder variable
            configFileFolder = System.IO.Path.Combine(basePath, "plugins", "IPCameraImage", "config");
            // Load json data and create C# object
            pluginConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<PluginConfig>(GarvoTix.PlugIn.loadPluginConfig(configFileFolder, defaultConfig));
            // Check if config folder exists. If not, create it
            if (!System.IO.Directory.Exists(configFileFolder)) System.IO.Directory.CreateDirectory(configFileFolder);
            #endregion

            return 0;
        }

        /// <summary>
        /// Guards startAfterComponentsReady so that widgets are built only once.
        /// </summary>
        bool alreadyStarted = false;

        /// <summary>
        /// Exceptions raised while starting widgets are written to the console, not rethrown to the
        /// host.
        /// </summary>
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try
            {
                EVEdebug("IPCameraImage plugin Started", this);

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


        public override void updateComponentFromLogic(GarvoTix.Component c)
        {
            // Reacts only to the plugin's own on/off switch.
            if (c.uid == "IPCameraImageOnOff")
            {
                // "True" or "TRUE" also enables. A value that is neither true nor false leaves the
                // status unchanged, but the config is still passed to updateInfo and saved.
                if (c.value.ToString().ToLower() == "true")
                {
                    pluginConfig.pluginStatus = "enabled";
                }
                if (c.value.ToString().ToLower() == "false")
                {
                    pluginConfig.pluginStatus = "disabled";
                }
                updateInfo(Newtonsoft.Json.JsonConvert.SerializeObject(pluginConfig));
            }
        }

        public override string updateInfo(string json)
        {

            // Unescapes quoted JSON, so {\"pluginStatus\":\"enabled\"} becomes
            // {"pluginStatus":"enabled"}.
            json = json.Replace(@"\""", "\"");

            pluginConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<PluginConfig>(json);

            #region SWITCH STATUS           
            // Only the exact string "disabled" turns the switch off. Any other status, including
            // null or "Disabled", turns it on.
            if (pluginConfig.pluginStatus == "disabled")
            {
                GarvoTix.Component switchOnOff = GarvoTix.PlugIn.globalComponentList.searchUID("IPCameraImageOnOff");
                // The switch is updated only when it disagrees with the status, so a value already
                // in step is left untouched.
                if (switchOnOff.value.ToString().ToLower() == "true")
                {
                    switchOnOff.updateValue("false");
                }
            }
            else
            {
                GarvoTix.Component switchOnOff = GarvoTix.PlugIn.globalComponentList.searchUID("IPCameraImageOnOff");
                if (switchOnOff.value.ToString().ToLower() == "false")
                {
                    switchOnOff.updateValue("true");
                }
            }
            #endregion
            // The unescaped input string is saved as received, not re-serialized from
            // pluginConfig, so fields that PluginConfig does not declare are kept in the file.
            GarvoTix.PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);


            return "";
        }

        /// <summary>
        /// Reads the config from disk each time instead of returning the in-memory pluginConfig,
        /// and falls back to defaultConfig.
        /// </summary>
        public override string getInfo()
        {
            return GarvoTix.PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }

        private bool isMyComponent(GarvoTix.Component c)
        {
            return true;
        }

        public override void startAfterComponentsReady()
        {
            // The flag is set before any widget is built, so a second call returns at once even if
            // the first one failed partway.
            if (alreadyStarted) return;
            alreadyStarted = true;

            // Collects every component registered under "ipcameraimage", each carrying its
            // settings as JSON in customData.
            List<GarvoTix.Component> allWidgets = GarvoTix.PlugIn.globalComponentList.findComponentsForSpecificPlugin("ipcameraimage");
            foreach (GarvoTix.Component w in allWidgets)
            {
                string data = w.customData;
                try
                {
                    dynamic parsedData = Newtonsoft.Json.JsonConvert.DeserializeObject(data);
                    // Custom data that parses to null is skipped without a log entry.
                    if (parsedData != null)
                    {
                        IPCameraImage.widgetFunction newWidget = new IPCameraImage.widgetFunction();
                        newWidget.baseObject = this;
                        newWidget.mainComponent = (Logic.Components.EVE.EVEInfo)w;
                        // The custom data needs an "imagepath" entry holding the camera URL, which
                        // getImage later downloads.
                        newWidget.imagepath = (string)parsedData["imagepath"];
                        newWidget.configure();
                        widgets.Add(newWidget);

                    }
                }
                catch (Exception)
                {
                    // A parse or cast failure skips only this widget, and the loop continues with
                    // the next one.
                    EVEdebug("Error checking input parameters");
                }
            }
            // Runs after the loop even when some or all widgets failed to load.
            OnInitComplete();
        }

    }
}
