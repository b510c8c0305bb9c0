/*
 * A notifications plugin that loads its JSON settings and opens an SQLite connection in a config
 * folder under the executable's folder. Once components are ready, it builds one widget function
 * for each notification component. Each widget is filled from that component's custom JSON with a
 * trigger component, an edge, a user list, content text and up to four info components, and is
 * then configured. The "NotificationsOnOff" toggle and the saved pluginStatus are kept in step:
 * flipping the toggle re-saves the config through updateInfo, and saving a config flips the toggle
 * to match.
 */
using GarvoTix;
using System;
using System.Collections.Generic;
using Logic.Components;
using Logic.Components.EVE;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Globalization;
using System.Reflection;
using SQLite;
using Logic;
using System.Runtime.CompilerServices;

namespace Notifications_Plugin
{    
    public class Notifications_Base : EVESuperBase        
    {
        public int parameterID = -1;
        public bool firstRequest = true;
        /// <summary>
        /// Shape of the saved settings JSON; defaultConfig is passed to loadPluginConfig as the
        /// fallback text.
        /// </summary>
        private class PluginConfig
        {
            public string configFileVersion = null; 
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
        }

        static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo
        {
            NumberDecimalSeparator = ".",
            NumberGroupSeparator = ",",
        };
        public SQLiteAsyncConnection db;
        String sqliteDbFile;
        PluginConfig pluginConfig;
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"Notifications_Plugin\",\"pluginStatus\":\"disabled\"}";

        /// <summary>
        /// Filled by startAfterComponentsReady, with one entry for each notification component
        /// whose custom data parses to non-null JSON.
        /// </summary>
        List<Notifications.widgetFunction> widgets = new List<Notifications.widgetFunction>();


        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            this.name = "Notifications_Base";
            this.company = "JALROVEX";
            this.originalUID = "Notifications_Base";
        }

        public override int start()
        {
           
            this.basePath = GarvoTix.PlugIn.exeFolder();
            configFileFolder = Path.Combine(this.basePath, "plugins", "Notifications", "config");
            // The config is loaded from configFileFolder before the folder is created, and the
            // folder is created before the database path inside it is used.
            pluginConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));
            if (!Directory.Exists(configFileFolder))
                Directory.CreateDirectory(configFileFolder);
            this.sqliteDbFile = Path.Combine(configFileFolder, "plugindb.sqlite");
            try
            {
                // If opening the connection throws, the error is only logged, db stays null and
                // start still returns 0.
                this.db = new SQLiteAsyncConnection(this.sqliteDbFile, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }

            return(0);
        }

        /// <summary>
        /// Set on the first call to startAfterComponentsReady, so repeated ready events build the
        /// widget list once.
        /// </summary>
        bool alreadyStarted = false;
        public override void EVEcomponentsReady(Object s = null, EventArgs e = null)
        {
            try
            {
                 EVEdebug("Notifications plugin Started", this);
                startAfterComponentsReady();

                // pluginConfig was set in start, so this only reports whether that load produced
                // an object.
                if (pluginConfig!=null)
                    EVEdebug("Configuration loaded", this);
                else
                    EVEdebug("Configuration not found", this);
            }
            catch(Exception es)
            {
                Console.WriteLine(es.Message);
            }
        }

        public override void updateComponentFromLogic(Component c)
        {
    
            // The toggle value is compared as lowercase text. Any value other than true or false
            // leaves the status unchanged, but the config is still re-saved.
            if (c.uid == "NotificationsOnOff")
            {
                 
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
            // Turns escaped quotes back into plain quotes, so text such as
            // {\"pluginStatus\":\"enabled\"} parses as ordinary JSON.
            json = json.Replace("\\\"", "\"");
            pluginConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<PluginConfig>(json);

            // Only the exact text "disabled" counts as off; any other status, including null, sets
            // the toggle on. The toggle is written only when it disagrees with the status.
            if (pluginConfig.pluginStatus == "disabled")
            {
                Component co = PlugIn.globalComponentList.searchUID("NotificationsOnOff");
                if (co.value.ToString().ToLower() == "true")
                {
                    co.updateValue("false");
                }
            }
            else
            {
                Component co = PlugIn.globalComponentList.searchUID("NotificationsOnOff");
                if (co.value.ToString().ToLower() == "false")
                {
                    co.updateValue("true");
                }

            }

                // The unescaped input text is what gets saved, not a reserialization of
                // pluginConfig.
                PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);
            return "";
        }

        public override string getInfo()
        {
            // Returns the stored config text rather than the in-memory pluginConfig.
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }

        public override void addedComponentFromLogic(Component c)
        {
 
        }

        public override void startAfterComponentsReady()
        {
 
            if (alreadyStarted) return;
            alreadyStarted = true;

            List<Component> components = PlugIn.globalComponentList.findComponentsForSpecificPlugin("notification");
            foreach (Component component in components)
            {
                String customData = component.customData;

                try
                {
                    dynamic customdatajson = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(customData);

                    if (customdatajson != null)
                    {
                        Notifications.widgetFunction wf = new Notifications.widgetFunction();
                        wf.baseObject = this;
                        wf.mainComponent = (EVEInfo)component;

                        try
                        {
                            // A failure while reading any of these fields is swallowed. The widget
                            // is still added and configured with whatever was set before the
                            // failure.
                            if ((bool)customdatajson["componentEnabled"])
                            {
                                // The component id is stored as text, so "12" becomes 12 before
                                // the lookup.
                                wf.triggedComponent = searchByParameterId(Convert.ToInt32((string)customdatajson["component"]));
                                wf.edge = (string)customdatajson["edge"];

                                List<string> users = new List<string>();
                                // The users field is a JSON array encoded inside a string; it is
                                // parsed with fastJSON and null entries are dropped.
                                List<object> usersList = fastJSON.JSON.Parse((string)customdatajson["users"]) as List<object>;
                                foreach (string user in usersList)
                                {
                                    if (user != null)
                                        users.Add(user);
                                }
                                wf.Users = users;
                                wf.subject = component.title;
                                wf.content = (string)customdatajson["content"];
                                // "None" marks an empty info slot, which is left unset on the
                                // widget.
                                if ((string)customdatajson["info1"] != "None")
                                    wf.info1 = (EVEInfo)searchByParameterId(Convert.ToInt32((string)customdatajson["info1"]));

                                if ((string)customdatajson["info2"] != "None")
                                    wf.info2 = (EVEInfo)searchByParameterId(Convert.ToInt32((string)customdatajson["info2"]));

                                if ((string)customdatajson["info3"] != "None")
                                    wf.info3 = (EVEInfo)searchByParameterId(Convert.ToInt32((string)customdatajson["info3"]));

                                if ((string)customdatajson["info4"] != "None")
                                    wf.info4 = (EVEInfo)searchByParameterId(Convert.ToInt32((string)customdatajson["info4"]));
                            }
                        }
                        catch
                        {
                        }

                        // The widget is added to the list before configure runs.
                        widgets.Add(wf);

                        wf.configure();
                    }
                }


                catch (Exception es)
                {
                    // Custom data that fails to parse skips only this component; the loop
                    // continues with the rest.
                    this.EVEdebug("Error checking input parameters", null);
                }
               
            }

            // Runs once, after every notification component has been processed.
            OnInitComplete();
        }

    }
}
