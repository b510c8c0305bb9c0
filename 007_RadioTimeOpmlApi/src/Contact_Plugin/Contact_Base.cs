/*
 * Keeps the Contact plugin's on/off configuration in step with its ContactOnOff switch, and builds
 * a widget for each component assigned to the "contact" plugin. start must run first: it builds
 * the config folder path under the executable folder and loads the JSON configuration into
 * pluginConfig, which later methods read without a null check. When the switch changes,
 * updateComponentFromLogic rewrites pluginStatus and passes the serialized config through
 * updateInfo, which parses it, sets the switch to match and saves it. startAfterComponentsReady
 * runs only once and copies name, email and phone from each component's customData into a new
 * widget.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Globalization;
using Logic.Components;
using Logic.Components.EVE;
using GarvoTix;
using Newtonsoft.Json;

namespace Contact_Plugin
{
    public class Contact_Base : EVESuperBase
    {
        private class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
        }

        public int parameterID = -1;
        public bool firstRequest = true;

        /// <summary>
        /// Fallback configuration passed to loadPluginConfig in start and getInfo, with the plugin
        /// starting out disabled.
        /// </summary>
        String defaultConfig =
        "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"Contact_Plugin\",\"pluginStatus\":\"disabled\"}";

        private PluginConfig pluginConfig;

        List<Contact.widgetFunction> widgets = new List<Contact.widgetFunction>();

        public override void setComponentInitVar()
        {
            base.setComponentInitVar();

            name = "Contact_Base";
            company = "JALROVEX";
            originalUID = "Contact_Base";
        }

        /// <summary>
        /// Fixes "." as the decimal separator and "," as the group separator whatever the current
        /// culture is.
        /// </summary>
        static readonly NumberFormatInfo DecimalSeparatorFormat =
                        new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };

        public override int start()
        {
            basePath = GarvoTix.PlugIn.exeFolder();
            configFileFolder = basePath + Path.DirectorySeparatorChar
                                   + "plugins" + Path.DirectorySeparatorChar
                                   + "Contact" + Path.DirectorySeparatorChar
                                   + "config";

            // The config is loaded before the folder-exists check, so on a first run the folder is
            // created only after this load.
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

            if (!Directory.Exists(configFileFolder)) //Create Contact plugin config folder
            {
                Directory.CreateDirectory(configFileFolder);
            }

            return 0;
        }

        bool alreadyStarted = false;
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        { //EVE system ready >> First method to be call if the plugin is loaded at EVE start up

            try
            {
                EVEdebug("Contact plugin Started", this);

                // Guarded by alreadyStarted, so further ready events do not rebuild the widgets.
                startAfterComponentsReady(); // Call the equivalent of Init for current plugin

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

        public override void updateComponentFromLogic(Component c)
        { //Call for every existing EVE component when a component is updated (updated by plugin or by EVE web Gui)

            // A value other than true or false leaves pluginStatus unchanged, but the config is
            // still sent through updateInfo and saved.
            if (c.uid == "ContactOnOff")
            {
                if (c.value.ToString().ToLower() == "true")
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

        public override string updateInfo(string json)
        { //Called by PlugIn.cs when a update is triggered by web getInfo_plugin.

            // Unescapes quotes so that JSON arriving escaped parses, e.g.
            // {\"pluginStatus\":\"enabled\"} becomes {"pluginStatus":"enabled"}.
            json = json.Replace("\\\"", "\"");

            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);

            // Any status other than exactly "disabled", including null, is treated as enabled.
            if (pluginConfig.pluginStatus == "disabled")
            {
                Component component = PlugIn.globalComponentList.searchUID("ContactOnOff");

                // updateValue is called only when the switch disagrees with the status, so a
                // switch that already matches is left untouched.
                if (component.value.ToString().ToLower() == "true")
                {
                    component.updateValue("false");
                }
            }
            else
            {
                Component component = PlugIn.globalComponentList.searchUID("ContactOnOff");

                if (component.value.ToString().ToLower() == "false")
                {
                    component.updateValue("true");
                }

            }

            // The unescaped input string is saved as received, not a re-serialization of
            // pluginConfig.
            PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);

            return "";
        }

        public override string getInfo()
        {  //Called by PlugIn.cs when a update is triggered by web getInfo_plugin.
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }

        bool isMyComponent(Component c)
        {
            return true;
        }

        public override void startAfterComponentsReady()
        {
            // Without this guard a second call would create a second widget for each component and
            // add it to widgets again.
            if (alreadyStarted) return;
            alreadyStarted = true;

            List<Component> separateComponents = new List<Component>();

            separateComponents = PlugIn.globalComponentList.findComponentsForSpecificPlugin("contact");

            foreach (Component component in separateComponents)
            {
                String json = component.customData;

                try
                {
                    // Each component is parsed in its own try block, so bad JSON or a failed cast
                    // is logged and the loop moves on to the next component.
                    var dynamicJso = JsonConvert.DeserializeObject<dynamic>(json);

                    // Content that parses to nothing, such as a JSON null, produces no widget.
                    if (dynamicJso != null)
                    {
                        Contact.widgetFunction widget = new Contact.widgetFunction();
                        widget.baseObject = this;
                        // A component that is not an EVEInfo makes this cast throw, which the
                        // catch below logs.
                        widget.mainComponent = (EVEInfo)component;
                        component.supportObject = widget;

                        // A missing key yields a null field on the widget rather than an error.
                        widget.name = (string)dynamicJso["name"];
                        widget.email = (string)dynamicJso["email"];
                        widget.phone = (string)dynamicJso["phone"];

                        widget.configure();

                        widgets.Add(widget);
                    }
                }
                catch (Exception)
                {
                    EVEdebug("Error checking input parameters", null);
                }
            }

            // Signals completion after every component has been tried, including any that failed.
            OnInitComplete();
        }
    }
}
