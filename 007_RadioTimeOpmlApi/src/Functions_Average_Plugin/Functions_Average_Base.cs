/*
 * Plugin component that attaches an averaging timer to each tagged parameter. start reads the
 * plugin settings from a config folder under the executable's folder, passing defaultConfig to the
 * loader, and deserializes them into PluginConfig. When the host reports its components ready,
 * startAfterComponentsReady runs once. For each component tagged Function_Average, it reads the
 * component's user data JSON and wires up a widgetFunction. That component is the output, the
 * parameter named by sourceComponent is the input, and everySeconds sets the window. It then
 * signals that init is complete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Functions_Average;
using Logic.Components.EVE;
using Newtonsoft.Json;


namespace Functions_Average_Plugin
{
    public class Functions_Average_Base : Logic.Components.EVE.EVESuperBase
    {
        public int parameterID = -1;
        public bool firstRequest = true;
        private PluginConfig pluginConfig;
        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"Functions_Average_Plugin\",\"pluginStatus\":\"disabled\"}";
        List<widgetFunction> widgets = new List<widgetFunction>();

        private static readonly System.Globalization.NumberFormatInfo DecimalSeparatorFormat = new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };

        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "Functions_Average_Base";
            company = "JALROVEX";
            originalUID = "Functions_Average_Base";  // must be unique
        }

        public override int start()
        {
            basePath = GarvoTix.PlugIn.exeFolder();
            configFileFolder = Path.Combine(basePath, "plugins", "Functions_Average", "config");
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(GarvoTix.PlugIn.loadPluginConfig(configFileFolder, @defaultConfig));
            if (!Directory.Exists(configFileFolder)) Directory.CreateDirectory(configFileFolder);
            return 0;
        }

        /// <summary>
        /// Any exception here is written to the console and swallowed, so startup errors do not
        /// reach the host. The configuration message only reports whether start produced a
        /// PluginConfig.
        /// </summary>
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try
            {
                EVEdebug("Functions_Average plugin Started", this);

                startAfterComponentsReady();
                if (pluginConfig != null)
                    EVEdebug("Configuration loaded", this);
                else EVEdebug("Configuration not found", this);
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }

        /// <summary>
        /// Reloads the settings on every call instead of returning the copy held in pluginConfig.
        /// </summary>
        public override string getInfo() // info about plugin page
        {
            return GarvoTix.PlugIn.loadPluginConfig(configFileFolder, @defaultConfig);
        }

        /// <summary>
        /// Fields are matched by name to the keys of the config JSON.
        /// </summary>
        private class PluginConfig
        {
            public String configFileVersion = null;
            public String error = null;
            public String description = null;
            public String pluginStatus = null;
        }

        private bool isMyComponent(GarvoTix.Component c)
        {
            return true;
        }
        /// <summary>
        /// The method is public and is also called from EVEcomponentsReady. This flag makes repeat
        /// calls return at once, so no component gets a second timer.
        /// </summary>
        bool alreadyStarted = false;
        public override void startAfterComponentsReady()
        {
            if (alreadyStarted) return;
            alreadyStarted = true;

            List<GarvoTix.Component> lis = GarvoTix.PlugIn.globalComponentList.findComponentsByUserDataPlugin("Function_Average");
            foreach (GarvoTix.Component c in lis)
            {
                String userD = c.userData;
                try
                {
                    // Expected user data looks like {"sourceComponent":"p1","everySeconds":"60"}.
                    // That example averages parameter p1 into this component once a minute.
                    dynamic data = JsonConvert.DeserializeObject<dynamic>(userD);
                    if (data != null)
                    {
                        widgetFunction objFun = new widgetFunction();
                        objFun.baseObject = this;
                        // If the component is not an EVEParameter, or its JSON is invalid, the
                        // exception is caught below and that component is skipped.
                        objFun.mainComponent = (Logic.Components.EVE.EVEParameter)c;
                        System.Console.WriteLine("OBJ : " + objFun.mainComponent.uid);
                        objFun.sourceComponent = Logic.Components.EVE.EVESuperBase.searchByParameterId((string)data["sourceComponent"]);
                        objFun.everySeconds = (String)data["everySeconds"];
                        objFun.configure();
                    }
                }
                catch (Exception) { }

            }
            // Runs after every tagged component has been tried, including any that failed.
            OnInitComplete();
        }
    }
}
