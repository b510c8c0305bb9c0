/*
 * Keeps the email account plugin's on/off status in a JSON config file under the executable's
 * plugins folder, and keeps it in step with the "EmailAccountOnOff" switch component. start must
 * run first: it sets configFileFolder and loads the config, falling back to defaultConfig, and
 * both updateInfo and getInfo depend on that. When components are ready, a single pass reads each
 * email-account component's customData JSON into a configured widgetFunction. Switch changes go
 * through updateComponentFromLogic to updateInfo, which re-parses the status, aligns the switch
 * and saves.
 */
using GarvoTix;
using Logic.Components.EVE;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.IO;
using EmailAccount;

namespace EmailAccount_Plugin
{
    public class EmailAccount_Base : EVESuperBase
    {
        public int parameterID = -1;
        public bool firstRequest = true;

        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };
        /// <summary>
        /// Fields match the keys of the stored JSON by name, so deserializing fills them directly.
        /// </summary>
        private class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
        }

        /// <summary>
        /// Fallback passed to loadPluginConfig; because its status is "disabled", the plugin starts
        /// switched off.
        /// </summary>
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"EmailAccount_Plugin\",\"pluginStatus\":\"disabled\"}";
        private PluginConfig pluginConfig = null;

        public List<widgetFunction> widgets = new List<widgetFunction>();
        /// <summary>
        /// Guard so the widget list is built only once, even if startAfterComponentsReady is
        /// reached more than once.
        /// </summary>
        bool alreadyStarted = false;

        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "EmailAccount_Base";
            company = "JALROVEX";
            originalUID = "EmailAccount_Base";
        }


        public override int start()
        {
            //read from config file
            basePath = GarvoTix.PlugIn.exeFolder();
            // For example, <exeFolder>/plugins/EmailAccount/config; updateInfo and getInfo reuse
            // this path.
            configFileFolder = Path.Combine(basePath, "plugins", "EmailAccount", "config");

            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));
            if (!Directory.Exists(configFileFolder)) Directory.CreateDirectory(configFileFolder);
            return 0;
        }

        /// <summary>
        /// Any exception here is only written to the console and is not rethrown.
        /// </summary>
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try
            {
                EVEdebug("EmailAccount plugin Started", this);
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

        public override void updateComponentFromLogic(Component c)
        {
            if (c.uid == "EmailAccountOnOff")
            {
                // The switch value is compared as lowercase text; a value other than true or false
                // leaves the status unchanged, but the config is still re-serialized and saved.
                if (c.value.ToString().ToLower() == "true")
                {
                    pluginConfig.pluginStatus = "enabled";
                }
                if (c.value.ToString().ToLower() == "false")
                {
                    pluginConfig.pluginStatus = "disabled";
                }

                // Goes through updateInfo so the switch sync and the save follow the same path as
                // an external config update.
                updateInfo(JsonConvert.SerializeObject(pluginConfig));
            }
            
        }

        public override string updateInfo(string json)
        {
            // Unescapes quotes, so {\"pluginStatus\":\"enabled\"} becomes valid JSON before
            // parsing; this unescaped text is also what gets saved.
            json = json.Replace("\\\"", "\"");
            
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);
            //check if component exist and update
            if (pluginConfig.pluginStatus == "disabled") {
                Component componentOnOff = PlugIn.globalComponentList.searchUID("EmailAccountOnOff");
                // The switch is updated only when its value differs from the status.
                if (componentOnOff.value.ToString().ToLower() == "true")
                {
                    componentOnOff.updateValue("false");
                }                
            }
            else
            {
                Component componentOnOff = PlugIn.globalComponentList.searchUID("EmailAccountOnOff");
                if (componentOnOff.value.ToString().ToLower() == "false")
                {
                    componentOnOff.updateValue("true");
                }
                
            }
        
            // Saves the incoming text as given, not a re-serialization of pluginConfig.
            PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);
            return "";
        }

        public override string getInfo()
        {
            // Reads from disk each time rather than returning the in-memory pluginConfig.
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }

        private bool isMyComponent(Component c)
        {
            return true;
        }

        public override void startAfterComponentsReady()
        {
            if (alreadyStarted) return;
            alreadyStarted = true;

            //Enumerate all the components of all plugins
            //at the moment this function is called all components are already allocated
            //and all xml input parameters have been read

            List<Component> EmailAccountList = PlugIn.globalComponentList.findComponentsForSpecificPlugin("emailAccount");
            foreach (Component c in EmailAccountList)
            {
                var file = c.customData;
                try
                {

                    // customData is expected to be a JSON object with SMTP, Port, Username,
                    // Password and ssl keys; if it parses to JSON null, the component is skipped.
                    dynamic cData = JsonConvert.DeserializeObject(file);
                    if (cData != null)
                    {
                        widgetFunction voip = new widgetFunction();
                        voip.baseObject = this;
                        voip.SMTP = cData["SMTP"];
                        voip.Port = cData["Port"];
                        voip.Username = cData["Username"];
                        voip.Password = cData["Password"];
                        // ssl is read as text, so "true" gives true; other text such as "yes"
                        // throws FormatException, and the catch skips that component.
                        voip.SSL = Convert.ToBoolean((string)cData["ssl"]);
                        // configure runs before Add, so a component whose configure throws is
                        // never added to widgets.
                        voip.configure();

                        widgets.Add(voip);
                    }
                }
                catch (Exception ex)
                {
                    // The failing component is not identified in the log, and the loop goes on to
                    // the next one.
                    EVEdebug("Error checking input parameters", null);
                }
             
            }

            // Runs after every component has been tried, including any that failed.
            OnInitComplete();
        }

       
    }
}
