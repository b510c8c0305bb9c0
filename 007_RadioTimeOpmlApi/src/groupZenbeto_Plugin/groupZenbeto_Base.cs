using System;
using System.Collections.Generic;
using System.Linq;
using GarvoTix;
using Newtonsoft.Json;

using Logic.Components.EVE;

namespace groupZenbeto_Plugin
{
    /// <summary>
    /// Plugin base that keeps an enabled/disabled status on disk, mirrors it to the
    /// "groupZenbetoOnOff" switch, and builds one widget per assigned component.
    /// </summary>
    public class groupZenbeto_Base : EVESuperBase
    {
        private static readonly System.Globalization.NumberFormatInfo DecimalSeparatorFormat = new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };


        public int parameterID = -1;

        public bool firstRequest = true;


        public SQLite.SQLiteAsyncConnection db;
        /// <summary>
        /// Simple confif class
        /// </summary>
        private class PluginConfig
        {
            public string configFileVersion = null; //The version of this file (not used for the moment)
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
            
        }
        /// <summary>
        /// The default config for this plugin
        /// </summary>
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"groupZenbeto_Plugin\",\"pluginStatus\":\"disabled\"}"; //The default plugin config
        /// <summary>
        /// The actual pluginconfig. Will be the default one or the one loaded from disk
        /// </summary>
        private PluginConfig pluginConfig;

        public List<groupZenbeto.widgetFunction> widgets = new List<groupZenbeto.widgetFunction>();
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "groupZenbeto_Base"; //the unique name for this plugin (required!)
            company = "JALROVEX"; //and you can set a company name if you want.
            originalUID = "groupZenbeto_Base"; //used i.e for macOSX push or android push as identifier
        }
        /// <summary>
        /// Called before the MainLogic is up and running. No get or set methodes are available yet
        /// </summary>
        /// <returns></returns>
        public override int start()
        {
            //Do not do any getpar or setpar calls here because the MainLogic is not ready yet !!!

            //Build our path to our configs (we store all our configfiles for this plugin here)
            basePath = GarvoTix.PlugIn.exeFolder();
            // All config files for this plugin live under plugins/groupZenbeto/config next to the
            // entry assembly.
            configFileFolder = System.IO.Path.Combine(basePath, "plugins", "groupZenbeto", "config");

            //Lets load our config
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

            //Start your routine in EVEcomponentsReady!
            return (0);
        }
        /// <summary>
        /// Called after the mainLogic is ready. Get and Set methods are available now.
        /// </summary>
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try
            {
                EVEdebug("groupZenbeto plugin Started", this);

                startAfterComponentsReady();

                if (pluginConfig != null)
                {
                    EVEdebug("Configuration loaded", this);
                }
                else
                {
                    EVEdebug("Configuration not found", this);
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

            }
        }

        /// <summary>
        /// Called when a component of the MainLogic has been updated
        /// </summary>
        /// <param name="c">The component which has been changed</param>
        public override void updateComponentFromLogic(Component c)
        {
            if (c.uid == "groupZenbetoOnOff")
            {
                if (c.value.ToString().ToLower() == ("true"))
                {
                    pluginConfig.pluginStatus = "enabled";
                }
                if (c.value.ToString().ToLower() == ("false"))
                {
                    pluginConfig.pluginStatus = "disabled";
                }
                // Routing through updateInfo means a switch change is both persisted to disk and
                // synced back to the switch. A value other than true or false leaves the status
                // unchanged, but the config is still saved.
                updateInfo(JsonConvert.SerializeObject(pluginConfig));
            }
        }
        /// <summary>
        /// This updates the base-config (pluginConfig) on command.
        /// The updated config will be written to disk.
        /// </summary>
        /// <param name="json">The new config</param>
        /// <returns></returns>
        public override string updateInfo(string json)
        {
            // Callers may send the JSON with escaped quotes, so these are turned back into plain
            // quotes before parsing. The unescaped text is also what gets saved to disk further
            // down.
            json = json.Replace("\\\"", "\"");
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);

            // Only the exact text "disabled" turns the switch off. Any other status, including
            // null, is treated as enabled and drives the switch to true.
            if ((pluginConfig.pluginStatus == "disabled"))
            {
                Component cOnOff = PlugIn.globalComponentList.searchUID("groupZenbetoOnOff");
                // The switch is written only when its state differs from the config, so a matching
                // state produces no update.
                if (cOnOff.value.ToString().ToLower() == ("true"))
                {
                    cOnOff.updateValue("false");
                }
            }
            else
            {
                Component cOnOff = PlugIn.globalComponentList.searchUID("groupZenbetoOnOff");
                // This mirrors the check above for the enabled case.
                if (cOnOff.value.ToString().ToLower() == ("false"))
                {
                    cOnOff.updateValue("true");
                }
            }

            PlugIn.savePluginConfig(configFileFolder, json);

            EVEdebug("New configuration saved", this);

            return ("");

        }
        /// <summary>
        /// Who does not need some info like license file or so from a plugin? ;)
        /// Most of the time the config will be sufficient. If not it is possible to create a custom JSON array and give it back to the caller (usually TESinfo)
        /// </summary>
        /// <returns></returns>
        public override string getInfo()
        {
            // This returns what is on disk, not the in-memory pluginConfig. defaultConfig is used
            // when nothing is stored.
            return (PlugIn.loadPluginConfig(configFileFolder, defaultConfig)); //Just give back the current config json, we have nothing more to provide

        }

        /// <summary>
        /// Simple helper method to know if this component is used in your plugin
        /// </summary>
        /// <param name="c">The component you want to check</param>
        /// <returns></returns>
        private bool isMyComponent(Component c)
        {
            //Just return true, we have no actual logic here
            return (true);
        }
        /// <summary>
        /// A new compontent has been added to the mainLogic (by TESlink, TESinfo or whatever). 
        /// In this method you have to check if you want to use it or not.
        /// </summary>
        /// <param name="c">The new component</param>
        public override void addedComponentFromLogic(Component c)
        {
            //No new components, no action here
        }
        private bool alreadyStarted = false;

        public override void startAfterComponentsReady()
        {
            // EVEcomponentsReady calls this method. The flag ensures widgets and searchList
            // entries are built only once, even if it is called again.
            if (alreadyStarted) return;

            alreadyStarted = true;

            var C = PlugIn.globalComponentList.findComponentsForSpecificPlugin(("groupZenbeto")); //Get all components belonging to this plugin
            foreach (var item in C)
            {
                var customData = item.customData;
                // Any failure while reading one component's settings skips only that widget, and
                // the remaining components are still processed.
                try
                {
                    // customData must be a JSON object. A null result, for example from empty
                    // data, simply builds no widget.
                    var json = JsonConvert.DeserializeObject<dynamic>(customData);

                    if (json != null)
                    {
                        groupZenbeto.widgetFunction widget = new groupZenbeto.widgetFunction();

                        widget.baseObject = this;
                        widget.mainComponent = (EVEInfo)item;

                        // The list order is meaningful: index 0 to 6 holds combogruppo1 to
                        // combogruppo7. A missing key casts to a null string, which
                        // Convert.ToInt32 turns into 0 instead of throwing.
                        widget.combogruppo.Add(((EVEByte)searchByParameterId(Convert.ToInt32((string)json["combogruppo1"]))));
                        widget.combogruppo.Add(((EVEByte)searchByParameterId(Convert.ToInt32((string)json["combogruppo2"]))));
                        widget.combogruppo.Add(((EVEByte)searchByParameterId(Convert.ToInt32((string)json["combogruppo3"]))));
                        widget.combogruppo.Add(((EVEByte)searchByParameterId(Convert.ToInt32((string)json["combogruppo4"]))));
                        widget.combogruppo.Add(((EVEByte)searchByParameterId(Convert.ToInt32((string)json["combogruppo5"]))));
                        widget.combogruppo.Add(((EVEByte)searchByParameterId(Convert.ToInt32((string)json["combogruppo6"]))));
                        widget.combogruppo.Add(((EVEByte)searchByParameterId(Convert.ToInt32((string)json["combogruppo7"]))));

                        // timergruppo follows the same layout, with index 0 to 6 holding
                        // timergruppo1 to timergruppo7.
                        widget.timergruppo.Add(((EVESwitch)searchByParameterId(Convert.ToInt32((string)json["timergruppo1"]))));
                        widget.timergruppo.Add(((EVESwitch)searchByParameterId(Convert.ToInt32((string)json["timergruppo2"]))));
                        widget.timergruppo.Add(((EVESwitch)searchByParameterId(Convert.ToInt32((string)json["timergruppo3"]))));
                        widget.timergruppo.Add(((EVESwitch)searchByParameterId(Convert.ToInt32((string)json["timergruppo4"]))));
                        widget.timergruppo.Add(((EVESwitch)searchByParameterId(Convert.ToInt32((string)json["timergruppo5"]))));
                        widget.timergruppo.Add(((EVESwitch)searchByParameterId(Convert.ToInt32((string)json["timergruppo6"]))));
                        widget.timergruppo.Add(((EVESwitch)searchByParameterId(Convert.ToInt32((string)json["timergruppo7"]))));

                        // configure runs only after both lists hold all seven entries.
                        widget.configure();
                        widgets.Add(widget);

                        // The widget is registered under the uid of its main component. If this
                        // Add throws, the widget stays in widgets but is not in searchList.
                        searchList.Add(widget.mainComponent.uid, widget);
                    }

                }
                catch (Exception)
                {
                   EVEdebug("Error checking input parameters", null);
                }
            }
            // This is raised once after all components have been tried, even when some of them
            // failed.
            OnInitComplete();

        }
    }
   
}
