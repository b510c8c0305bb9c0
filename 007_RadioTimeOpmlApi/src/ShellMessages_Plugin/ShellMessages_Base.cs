/*
 * Loads this component's JSON configuration when it starts, then, once the host reports its
 * components ready, listens for changes on one parameter and parses each new value as JSON. start
 * builds the config folder path from the entry assembly's directory and deserializes the config
 * text into PluginConfig. EVEcomponentsReady logs, calls startAfterComponentsReady and reports
 * whether a configuration was loaded. startAfterComponentsReady attaches Comps_Change to the
 * parameter with id 999999, guarded by alreadyStarted. Comps_Change takes only messages whose src
 * is "eve" and whose ctx is "ModbusRtuSystem", and reads three text fields from their data.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using GarvoTix;
using Logic.Components.EVE;
using Newtonsoft.Json;
using ShellMessages;

namespace ShellMessages_Plugin
{
	public class ShellMessages_Base : EVESuperBase
    {


        public int parameterID = -1;
        public bool firstRequest = true;
        /// <summary>
        /// Passed to loadPluginConfig in both start and getInfo; its keys match the PluginConfig
        /// fields.
        /// </summary>
        string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"ShellMessages_Plugin\",\"pluginStatus\":\"disabled\"}";
        private List<widgetFunction> widgets = new List<widgetFunction>();

        private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };



        /// <summary>
        /// Json.NET fills these public fields from JSON keys of the same name, and any key missing
        /// from the text leaves its field null.
        /// </summary>
        private class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
        }

        PluginConfig pluginConfig;

        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "ShellMessages_Base";
            company = "JALROVEX";
            originalUID = "ShellMessages_Base";
        }
        
        /// <summary>
        /// Builds the folder path, for example an entry assembly in /app gives
        /// /app/plugins/Log/config, then returns 0.
        /// </summary>
        public override int start()
        {
            basePath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            configFileFolder = Path.Combine(basePath, "plugins", "Log", "config");
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));
            

            if (!Directory.Exists(configFileFolder)) Directory.CreateDirectory(configFileFolder);
            return 0;
        }
        
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            // Any exception is written to the console rather than passed back to the caller.
            try
            {
                EVEdebug("Log plugin Started", this);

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
        
        public override string getInfo()
        {
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }

       
        bool isMyComponent(Component c)
        {
            

            return true;
        }
         /// <summary>
         /// Once set, later calls to startAfterComponentsReady return at once, so Comps_Change is
         /// attached to the parameter only one time.
         /// </summary>
         private bool alreadyStarted = false;
        public override void startAfterComponentsReady()
        {
            if (alreadyStarted) return;

            alreadyStarted = true;

            EVEParameter snt = (EVEParameter)searchByParameterId(999999);
            snt.Change += new Component.ChangingHandler(Comps_Change);

                

            // Runs only after the change handler is attached.
            OnInitComplete();
        }

        private void Comps_Change(object sender, ComponentChangeEventArgs ca)
        {
            Console.WriteLine(ca._msg.value);

            // Turns the value into a string and parses it as untyped JSON, so the member reads
            // below are resolved at run time.
            dynamic pck = JsonConvert.DeserializeObject(ca._msg.value.ToString());

                    if (pck.src == "eve")
                    {
                        Console.WriteLine(pck.ctx);

                        // For example,
                        // {"src":"eve","ctx":"ModbusRtuSystem","data":{"countRegisters":"4","unit":"1","gateway":"g"}}
                        // reaches this block, while any other src or ctx is only printed or
                        // skipped.
                        if (pck.ctx == "ModbusRtuSystem")
                        {
                            dynamic msg = pck.data;
                            // Each cast reads the data field's value as text.
                            var countRegisters = ((string)msg.countRegisters);
                            var unit = ((string)msg.unit);
                            var gateway = ((string)msg.gateway);
                        }

                    }

        }


    }
}
