using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GarvoTix;
using Logic.Components.EVE;
using System.Reflection;
using Newtonsoft.Json;
using System.Net.Http;
using System.Globalization;
using System.Net.Mail;

namespace EmailSend_Plugin
{
    public class EmailSend_Base : EVESuperBase
    {
        // This is the plugin configuration structure
        private class PluginConfig
        {
            public String configFileVersion = null;
            public String error = null;
            public String description = null;
            public String pluginStatus = null;

            public PluginConfig() { }
        }

        public int parameterID = -1;
        public Boolean firstRequest = true;
        /// <summary>
        /// Passed to loadPluginConfig as the fallback text, with the plugin disabled.
        /// </summary>
        private String defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"EmailSend_Plugin\",\"pluginStatus\":\"disabled\"}";
        private PluginConfig pluginConfig = null;

        // Number format with point '.' as decimal separator and ',' as thousands separator
        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };

        private List<EmailSend.widgetFunction> widgets = new List<EmailSend.widgetFunction>();
        private bool alreadyStarted = false;
        
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();

            //Informamos a la API del estado actual del plugin
            name = "EmailSend_Base";
            company = "JALROVEX";
            originalUID = "EmailSend_Base";
        }

        public override int start()
        {
            //Load global properties
            //We save basepath independently from GarvoTix so we can use assembly locations in PlugIns submodules
            basePath = GarvoTix.PlugIn.exeFolder();
            // For example, basePath\plugins\EmailSend\config under the host's folder.
            configFileFolder = Path.Combine(basePath, "plugins", "EmailSend", "config");

            //Get configuration
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

            // Ensures the folder exists before savePluginConfig writes into it.
            if (!Directory.Exists(configFileFolder))
                Directory.CreateDirectory(configFileFolder);

            return 0;
        }

        //Callback when EVE software and plugins are loaded and ready so we can search for actual values
        //Called once all components are loaded
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try{
                EVEdebug("EmailSend plugin Started", this);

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
            if (c.uid == "EmailSendOnOff")
            {
                //Turn on/off plugin
                if (c.value.ToString().ToLower() == "true")
                {
                    pluginConfig.pluginStatus = "enabled";
                }
                // Any value other than true or false, in any letter case, leaves the status as it
                // was, but the configuration is still passed on and saved.
                if (c.value.ToString().ToLower() == "false")
                {
                    pluginConfig.pluginStatus = "disabled";
                }
                // Going through updateInfo gives a switch change the same handling as a received
                // configuration: applied, mirrored to the switch, saved.
                updateInfo(JsonConvert.SerializeObject(pluginConfig));
            }
        }

        /// <summary>
        /// Called when a new plugin configuration is received; applies and saves it
        /// </summary>
        public override string updateInfo(string json)
        {
            // Escaped quotes become plain quotes before parsing, and the replaced text is what
            // gets saved below, so the file holds the unescaped form.
            json = json.Replace("\\\"", "\"");    //Remove escape sequences that deserializer will not interpret alone
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);

            //Change component status
            if (pluginConfig.pluginStatus == "disabled")
            {
                Component onOff = (Component)PlugIn.globalComponentList.searchUID("EmailSendOnOff");
                // The switch is written only when its value differs from the status.
                if (onOff.value.ToString().ToLower() == "true")
                {
                    onOff.updateValue("false");
                }
            }
            else
            {
                // Any status other than "disabled", null included, counts as enabled and turns the
                // switch on.
                Component onOff = (Component)PlugIn.globalComponentList.searchUID("EmailSendOnOff");
                if (onOff.value.ToString().ToLower() == "false")
                {
                    onOff.updateValue("true");
                }
            }

            //Save configuration
            PlugIn.savePluginConfig(configFileFolder, json);

            EVEdebug("New configuration saved", this);
            return "";
        }

        /// <summary>
        /// Called from main app when some application want to read current configuration of plugin
        /// </summary>
        public override string getInfo()
        {
            // Returns the file contents, so a status not yet saved is not reflected.
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }

        private Boolean isMyComponent(Component c)
        {
            return true;
        }

        public override void startAfterComponentsReady()
        {
            // The flag makes repeated calls return at once, so no widget is configured, listed or
            // registered a second time.
            if (alreadyStarted)
                return; // nothing to do
            alreadyStarted = true;

            List<Component> components_email = PlugIn.globalComponentList.findComponentsForSpecificPlugin("emailMessage");

            foreach (Component c in components_email)
            {
                String cd = c.customData;    //JSON object with the widget settings
                try
                {
                    // Settings that parse to null are skipped. A missing key gives a null string
                    // for that field, and a failure here is caught so the remaining widgets still
                    // load.
                    dynamic dynJson = JsonConvert.DeserializeObject(cd);
                    if (dynJson != null)
                    {
                        EmailSend.widgetFunction w = new EmailSend.widgetFunction();
                        w.mainComponent = (EVEInfo)c;
                        w.baseObject = this;
                        w.component = (string)dynJson["component"];
                        w.edge = (string)dynJson["edge"];
                        w.subject = (string)dynJson["subject"];
                        w.info1 = (string)dynJson["info1"];
                        w.info2 = (string)dynJson["info2"];
                        w.info3 = (string)dynJson["info3"];
                        w.info4 = (string)dynJson["info4"];
                        w.image = (string)dynJson["image"];
                        w.content = (string)dynJson["content"];
                        w.componentEnabled = (string)dynJson["componentEnabled"];
                        w.destinations = (string)dynJson["sendTo"];
                        w.report = (string)dynJson["report"];
                        // The widget is configured before it is listed. If configure throws, it is
                        // neither added to widgets nor registered in searchList.
                        w.configure();
                        widgets.Add(w);
                        // Registered under the uid of the widget's own component.
                        searchList.Add(w.mainComponent.uid, w);
                    }
                }
                catch (Exception ex)
                {
                    EVEdebug("Error checking input parameters", null);
                }
            }
            // Tell MappIt! we're ready
            OnInitComplete();
        }
    } //End of class
}
