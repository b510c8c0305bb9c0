/*
 * Runs a plugin component that loads a JSON config from a plugins/PID/config folder under the
 * executable folder, opens a SQLite database in that folder, and once the host reports components
 * ready builds one widget per component assigned to the "pid" plugin from that component's JSON
 * custom data. start must run first, since it sets configFileFolder, which updateInfo and getInfo
 * read and write through. The config's pluginStatus and the PIDOnOff switch are kept in step both
 * ways. updateComponentFromLogic copies the switch state into the config and passes it to
 * updateInfo, which stores it and sets the switch to match.
 */
using Logic.Components.EVE;
using Newtonsoft.Json;
using GarvoTix;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace PID_Plugin
{
    public class PID_Base : EVESuperBase
    {
        /// <summary>
        /// Stays null if opening the file in start throws; the error is only written to the
        /// console.
        /// </summary>
        public SQLite.SQLiteAsyncConnection db;
        string sqliteDbFile { get; set; }
        public int parameterID = -1;
        public bool firstRequest = true;
        private PluginConfig pluginConfig { get; set; }
        /// <summary>
        /// Shape of the JSON config; every field is a string, and only pluginStatus is read or
        /// changed here.
        /// </summary>
        private class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
        }
        /// <summary>
        /// Handed to loadPluginConfig as its default text; its pluginStatus starts as disabled.
        /// </summary>
        private string defaultConfig = @"{""configFileVersion"":""1.0"",""error"":0,""description"":""PID_Plugin"",""pluginStatus"":""disabled""}";
        private List<PIDControl.widgetFunction> widgets = new List<PIDControl.widgetFunction>(); 
        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo() { NumberGroupSeparator = ",", NumberDecimalSeparator = "." };
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            this.name = "PID_Base";
            this.company = "JALROVEX";
            this.originalUID = "PID_Base";
        }
            
        /// <summary>
        /// Guards startAfterComponentsReady so widgets are built only once, even if it is called
        /// again.
        /// </summary>
        private bool alreadyStarted = false;

        public override int start()
        {
            basePath = GarvoTix.PlugIn.exeFolder();
            this.configFileFolder = System.IO.Path.Combine(basePath, "plugins", "PID", "config");
            // pluginConfig can end up null if the loaded text deserializes to nothing;
            // EVEcomponentsReady reports that case.
            this.pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

            if (!Directory.Exists(configFileFolder)) Directory.CreateDirectory(configFileFolder);

            this.sqliteDbFile = System.IO.Path.Combine(configFileFolder, "plugindb.sqlite");

            try
            {
                db = new SQLite.SQLiteAsyncConnection(sqliteDbFile);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }

            // Returns 0 whether or not the database opened.
            return 0;
        }
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try { 
                EVEdebug("PID plugin Started", this);
                startAfterComponentsReady();
                if (pluginConfig != null) EVEdebug("Configuration loaded", this); else EVEdebug("Configuration not found", this);
            } catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Only the PIDOnOff switch is handled; a value other than true or false (case-insensitive)
        /// leaves pluginStatus unchanged but still rewrites the config.
        /// </summary>
        public override void updateComponentFromLogic(Component c)
        {
            if (c.uid == "PIDOnOff")
            {
                if (c.value.ToString().ToLower() == "true")
                {
                    pluginConfig.pluginStatus = "enabled";
                }
                if (c.value.ToString().ToLower() == "false")
                {
                    pluginConfig.pluginStatus = "disabled";
                }

                this.updateInfo(Newtonsoft.Json.JsonConvert.SerializeObject(this.pluginConfig));
            }
        }
        public override string updateInfo(string json)
        {
            // Unescapes quotes so JSON that arrives with backslash-escaped quotes still parses,
            // e.g. {\"pluginStatus\":\"enabled\"} becomes {"pluginStatus":"enabled"}.
            json = json.Replace("\\\"", "\"");
            this.pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);
            // Any status other than exactly "disabled", including "enabled" or a null status,
            // counts as on and drives the switch to true.
            if (this.pluginConfig.pluginStatus == "disabled")
            {
                Component pidonoff = PlugIn.globalComponentList.searchUID("PIDOnOff");
                // The switch is only updated when its value differs, so matching states cause no
                // updateValue call.
                if (pidonoff.value.ToString().ToLower() == "true")
                {
                    pidonoff.updateValue("false");
                }
            }
            else
            {
                Component pidonoff = PlugIn.globalComponentList.searchUID("PIDOnOff");
                if (pidonoff.value.ToString().ToLower() == "false")
                {
                    pidonoff.updateValue("true");
                }
            }

            // The unescaped input text is what gets saved, not a reserialized pluginConfig.
            PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);
            return "";
        }

        /// <summary>
        /// Reads the config back from disk rather than returning the in-memory pluginConfig.
        /// </summary>
        public override string getInfo()
        {
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }

        private bool isMyComponent(GarvoTix.Component c)
        {
            return true;
        }
        public override void addedComponentFromLogic(GarvoTix.Component c)
        {

        }
        public override void startAfterComponentsReady()
        {
            if (alreadyStarted) return;

            alreadyStarted = true;
            List<GarvoTix.Component> components = PlugIn.globalComponentList.findComponentsForSpecificPlugin("pid");
            foreach(GarvoTix.Component c in components)
            {
                string x = c.customData;
                try
                {
                    // Empty custom data deserializes to null and the component is skipped; text
                    // that is not JSON throws and reaches the outer catch.
                    dynamic d = JsonConvert.DeserializeObject<object>(x);
                    if (d != null)
                    {
                        PIDControl.widgetFunction w = new PIDControl.widgetFunction();
                        w.baseObject = this;
                        w.mainComponent = (EVEInfo)c;
                        try
                        {
                            // The ids arrive as strings, e.g. "12" resolves through
                            // searchByParameterId(12); a missing or non-numeric value stops the
                            // remaining assignments, yet the widget is still configured and added
                            // below.
                            w.setpoint = this.searchByParameterId(Convert.ToInt32((string)d["setpoint"]));
                            w.destination = this.searchByParameterId(Convert.ToInt32((string)d["destination"]));
                            w.feedback = this.searchByParameterId(Convert.ToInt32((string)d["feedback"]));
                            w.proportional = d["proportional"];
                            w.integral = (string)d["integral"];
                            w.derivative = (string)d["derivative"];
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Error:"+ ex.Message);
                        }
                        w.configure();
                        this.widgets.Add(w);

                    }
                }
                catch (Exception)
                {
                    EVEdebug("Error checking input parameters", null);
                }
            }
            // Runs after every component has been processed, whatever errors were caught along the
            // way.
            this.OnInitComplete();
        }
        
    }
}
