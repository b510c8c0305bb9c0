/*
 * Loads and saves the plugin's JSON configuration and builds one BathRoom.widgetFunction per
 * component assigned to the bathroom plugin. start sets the config folder and reads the config.
 * EVEcomponentsReady then calls startAfterComponentsReady, which parses each component's
 * customData and wires its switches. The BathRoomOnOff switch and pluginStatus are kept in step: a
 * switch change rewrites the config through updateInfo, and updateInfo corrects the switch when it
 * disagrees with the stored status.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using Logic.Components;
using Logic.Components.EVE;
using GarvoTix;
using GarvoTix.Components;
using System.Reflection.Emit;
using System.Globalization;
using Newtonsoft.Json;

namespace BathRoom_Plugin
{
    public class BathRoom_Base : EVESuperBase
    {
        public int parameterID = -1;
        public bool firstRequest = true;
        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };
        private PluginConfig pluginConfig;
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"BathRoom_Plugin\",\"pluginStatus\":\"disabled\"}";
        /// <summary>
        /// Keeps the configured widgets referenced for the life of this component.
        /// </summary>
        List<BathRoom.widgetFunction> widgets = new List<BathRoom.widgetFunction>(); 
        
        

        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "BathRoom_Base";
            company = "JALROVEX";
            originalUID = "BathRoom_Base";
        }

        public override int start()
        {
            basePath = GarvoTix.PlugIn.exeFolder();
            configFileFolder = Path.Combine(basePath, "plugins", "BathRoom", "config");
            // The config is read before the folder is created, and defaultConfig is passed along
            // as the fallback content.
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder,defaultConfig));

		    if (!Directory.Exists(configFileFolder)) Directory.CreateDirectory(configFileFolder);

            return 0;
        }

        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            // Exceptions that escape widget setup are only written to the console, so startup
            // continues.
            try
            {
                EVEdebug("BathRoom plugin Started", this);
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
            if (c.uid == "BathRoomOnOff")
            {
                // The value is compared case-insensitively; anything other than true or false
                // leaves the status unchanged, but the config is still re-saved.
                if (c.value.ToString().ToLower()== "true")
                {
                    pluginConfig.pluginStatus = "enabled";
                }
                if (c.value.ToString().ToLower()== "false")
                {
                    pluginConfig.pluginStatus = "disabled";
                }
                updateInfo(JsonConvert.SerializeObject(pluginConfig));
            }

        }


        public override string updateInfo(string json)
        {
            // Turns each backslash-quote pair into a plain quote so JSON that arrives with escaped
            // quotes can be parsed.
            json = json.Replace("\\\"", "\"");
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);

            // Only the exact string disabled turns the switch off; any other status, including a
            // missing one, is treated as enabled.
            if (pluginConfig.pluginStatus == "disabled")
            {
                Component onOff = PlugIn.globalComponentList.searchUID("BathRoomOnOff");
                if (onOff.value.ToString().ToLower() == "true")
                {
                    onOff.updateValue("false");
                }
            }
            else
            {
                Component onOff = PlugIn.globalComponentList.searchUID("BathRoomOnOff");
                if (onOff.value.ToString().ToLower() == "false")
                {
                    onOff.updateValue("true");
                }
            }
               
		    // The unescaped input text is what gets saved, not a re-serialized pluginConfig.
		    PlugIn.savePluginConfig(configFileFolder, json);
		    EVEdebug("New configuration saved", this);

            return "";
        }

        public override string getInfo()
        {
            // Returns the stored file contents rather than the in-memory pluginConfig.
            return PlugIn.loadPluginConfig(configFileFolder,defaultConfig);
        }

        private class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
        }

        private bool isMyComponent(Component c)
        {
            return true;
        }

        bool alreadyStarted = false;

        public override void addedComponentFromLogic(Component c)
        {
            
        }

        public override void startAfterComponentsReady()
        {
            // Stops a second call from rebuilding widgets, which would attach duplicate handlers
            // to the same switches and call OnInitComplete again.
            if (alreadyStarted) return;
            alreadyStarted = true;

            List<Component> bathroomList = PlugIn.globalComponentList.findComponentsForSpecificPlugin("bathroom");

            foreach (Component c in bathroomList)
            {
                // customData is expected to be a JSON object with delayBeforeStart, fanTime,
                // input, output and sensor strings.
                string json = c.customData;

                try
                {
                    dynamic data = JsonConvert.DeserializeObject(json);
                    
                    if (data != null)
                    {
                        BathRoom.widgetFunction function = new BathRoom.widgetFunction();
                        function.baseObject = this;

                        function.delayBeforeStart = (string)data["delayBeforeStart"];
                        function.fanTime = (string)data["fanTime"];
                        
                        string input = (string)data["input"];
                        string output = (string)data["output"];
                        string sensor = (string)data["sensor"];
                        
                        // The value None skips that switch; any other value is appended to
                        // EVESwitch to form the UID, so 12 looks up EVESwitch12.
                        if (input != "None")
                            function.input = (EVESwitch)PlugIn.globalComponentList.searchUID("EVESwitch"+input);

                        if (output != "None")
                            function.output = (EVESwitch)PlugIn.globalComponentList.searchUID("EVESwitch" + output);

                        if (sensor != "None")
                            function.sensor = (EVESwitch)PlugIn.globalComponentList.searchUID("EVESwitch" + sensor);

                        // The widget is added only after configure succeeds, so a component whose
                        // lookup or cast fails is left out of widgets.
                        function.configure();
                        widgets.Add(function);
                    }
                }
                catch (Exception)
                {
                    // Errors are caught per component, so one bad entry is logged and the loop
                    // moves on to the next.
                    EVEdebug("Error checking input parameters");
                }
            }

            


            // Completion is signalled only after every bathroom component has been processed.
            OnInitComplete();
        }

    }
}
