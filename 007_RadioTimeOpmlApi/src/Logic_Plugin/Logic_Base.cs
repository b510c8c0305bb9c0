/*
 * Runs a logic plugin on the EVE component framework. At start it loads a JSON plugin
 * configuration from a plugins/Logic/config folder under the executable folder. Once all
 * components are ready, it builds one widgetFunction per component assigned to the "logic" plugin,
 * using that component's customData JSON. Enabling and disabling go through the "LogicOnOff"
 * component and updateInfo, which keep pluginStatus and that component's value in step and save
 * the configuration. start has to run first, because it sets configFileFolder and pluginConfig,
 * which the other members read.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Logic.Components.EVE;
using GarvoTix;
using Logic;
using System.Reflection;
using Newtonsoft.Json;
using Renci.SshNet;
using Renci.SshNet.Common;
using System.Globalization;


namespace Logic_Plugin
{
    public class Logic_Base : EVESuperBase
    {
		/// <summary>
		/// Fixed number format with "." as decimal separator and "," as group separator,
		/// independent of the current culture.
		/// </summary>
		private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };
		
        /// <summary>
        /// Null until start runs; updateInfo replaces it with a newly deserialized object each
        /// time.
        /// </summary>
        private PluginConfig pluginConfig;
		
		public int parameterID = -1;
		public bool firstRequest = true;
		
		/// <summary>
        /// Default configuration file
        /// </summary>
        private string defaultConfig =
        "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"Logic_Plugin\",\"pluginStatus\":\"disabled\"}";
		
		/// <summary>
		/// Filled only by startAfterComponentsReady, one entry per logic component whose customData
		/// parsed and configured without throwing.
		/// </summary>
		List<widgetFunction> widgets = new List<widgetFunction>();
		
		/// <summary>
		/// Set on the first startAfterComponentsReady call so that a later call returns early
		/// instead of adding duplicate widgets.
		/// </summary>
		private bool alreadyStarted = false;

        /// <summary>
        /// Calls the base first so these identity fields overwrite whatever it set.
        /// </summary>
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            this.name = "Logic_Base";
            this.company = "JALROVEX";
            this.originalUID = "Logic_Base";
        }

        /// <summary>
        /// Loads the configuration with defaultConfig passed as the fallback text, then makes sure
        /// the folder exists so later savePluginConfig calls have somewhere to write; always
        /// returns 0.
        /// </summary>
        public override int start()
        {

            this.basePath = GarvoTix.PlugIn.exeFolder();
            configFileFolder = Path.Combine(this.basePath, "plugins", "Logic", "config");
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

            if (!Directory.Exists(configFileFolder)) Directory.CreateDirectory(configFileFolder);
			
            return 0;
        }

        /// <summary>
        /// Builds the widgets first and then logs whether a configuration was loaded; any exception
        /// is written to the console instead of being rethrown.
        /// </summary>
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {

            try
            {
                EVEdebug("Logic plugin Started", this);
                startAfterComponentsReady();

                if (pluginConfig != null) EVEdebug("Configuration loaded", this);
                else EVEdebug("Configuration not found", this);

            }
            catch (Exception excp)
            {
                Console.WriteLine(excp.Message);
            }

        }

        /// <summary>
        /// Reacts only to LogicOnOff and compares its value as lower-cased text, so "True" and
        /// "TRUE" both enable. Any other value leaves pluginStatus unchanged, but the configuration
        /// is still passed through updateInfo and saved.
        /// </summary>
        public override void updateComponentFromLogic(Component c)
        {
            if (c.uid == "LogicOnOff")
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
        {
            // Turns escaped quotes into plain ones before parsing, e.g.
            // {\"pluginStatus\":\"enabled\"} becomes {"pluginStatus":"enabled"}.
            json = json.Replace("\\\"", "\"");

            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);

            // Only the exact text "disabled" counts as off; any other status, including null,
            // takes the else branch and switches LogicOnOff on.
            if (pluginConfig.pluginStatus == "disabled")
            {
                //to stop the added components

                Component cOnOff = PlugIn.globalComponentList.searchUID("LogicOnOff");

                // LogicOnOff is written only when its current value disagrees with the status, so
                // a matching value is left alone.
                if (cOnOff.value.ToString().ToLower() == "true")
                {

                    cOnOff.updateValue("false");

                }



            }

            else
            {

                Component cOnOff = PlugIn.globalComponentList.searchUID("LogicOnOff");

                if (cOnOff.value.ToString().ToLower() == "false")
                {

                    cOnOff.updateValue("true");
                }


            }

            //save in file

            PlugIn.savePluginConfig(configFileFolder, json);
            // What gets saved is the unescaped input text, not a re-serialization of pluginConfig,
            // so keys the class does not declare are kept in the file.
            EVEdebug("New configuration saved", this);

            return "";
        }


        /// <summary>
        /// Reads from disk on every call instead of returning the in-memory pluginConfig, so it
        /// reflects the last saved file or the default text.
        /// </summary>
        public override string getInfo()
        {
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);

        }

        private bool isMyComponent(Component c)
        {
            return true;
        }

		
        //---------------------------------------------------------------------------------

        public override void addedComponentFromLogic(Component c)
        {
            try
            {

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
		
        /// <summary>
        /// Read the components and process the condition
        /// </summary>
        public override void startAfterComponentsReady()
        {
            if (this.alreadyStarted) return;
            this.alreadyStarted = true;
			
            //search the logic component
            List<Component> components = PlugIn.globalComponentList.findComponentsForSpecificPlugin("logic");


            // Each component is handled inside its own try, so a malformed entry is printed to the
            // console and skipped while the remaining components still get widgets.
            foreach (var component in components)
            {

                string componentConfigurationLogic = component.customData;

                try
                {
                    dynamic componentJSON = JsonConvert.DeserializeObject(componentConfigurationLogic);

                    if (componentJSON != null)
                    {
						
                        widgetFunction function = new widgetFunction();
                        //we need to Pass this to the widgets fucntions list in order ot get the Logicalstatus
                        function.baseObject = this;

                        // A component that is not an EVEInfo throws InvalidCastException here, so
                        // it is skipped through the catch.
                        function.mainComponent = (EVEInfo)component;

                        function.operation = componentJSON["Operation"];

                        // input

                        string Input1ID = componentJSON["Input1"];
                        string Input2ID = componentJSON["Input2"];
                        string Input3ID = componentJSON["Input3"];
                        string Input4ID = componentJSON["Input4"];

                        // output

                        string Output1ID = componentJSON["Output1"];
                        string Output2ID = componentJSON["Output2"];
                        string Output3ID = componentJSON["Output3"];
                        string Output4ID = componentJSON["Output4"];

                        //widget
                        string Inputcounter = componentJSON["inputcounter"];
                        // The counter's uid is "EVEInfo" followed by the JSON value, e.g. "3"
                        // looks up "EVEInfo3".
                        function.inputcounter = (EVEInfo)PlugIn.globalComponentList.searchUID("EVEInfo" + Inputcounter);

                        // Logic
                        function.edge1 = componentJSON["Edge1"];
                        function.edge2 = componentJSON["Edge2"];
                        function.edge3 = componentJSON["Edge3"];
                        function.edge4 = componentJSON["Edge4"];

                        // Convert.ToBoolean accepts "true" or "false" in any case and turns a null
                        // (missing key) into false; any other text throws FormatException and
                        // skips the component.
                        function.invertInput1 = Convert.ToBoolean((string)componentJSON["input1Invert"]);
                        function.invertInput2 = Convert.ToBoolean((string)componentJSON["input2Invert"]);
                        function.invertInput3 = Convert.ToBoolean((string)componentJSON["input3Invert"]);
                        function.invertInput4 = Convert.ToBoolean((string)componentJSON["input4Invert"]);
                        function.invertOutput1 = Convert.ToBoolean((string)componentJSON["output1Invert"]);
                        function.invertOutput2 = Convert.ToBoolean((string)componentJSON["output2Invert"]);
                        function.invertOutput3 = Convert.ToBoolean((string)componentJSON["output3Invert"]);
                        function.invertOutput4 = Convert.ToBoolean((string)componentJSON["output4Invert"]);

                        function.moreinputs = componentJSON["moreinputs"];

                        // "None" or an empty string leaves the slot unset; otherwise the text is
                        // parsed as a parameter id, e.g. "12" calls searchByParameterId(12). A
                        // missing key gives null, which Convert.ToInt32 turns into 0.
                        if (Input1ID != "None" && Input1ID != "")   function.input1 = searchByParameterId(Convert.ToInt32(Input1ID));
                        if (Input2ID != "None" && Input2ID != "")   function.input2 = searchByParameterId(Convert.ToInt32(Input2ID));
                        if (Input3ID != "None" && Input3ID != "")   function.input3 = searchByParameterId(Convert.ToInt32(Input3ID));
                        if (Input4ID != "None" && Input4ID != "")   function.input4 = searchByParameterId(Convert.ToInt32(Input4ID));

                        if (Output1ID != "None" && Output1ID != "") function.output1 = searchByParameterId(Convert.ToInt32(Output1ID));
                        if (Output2ID != "None" && Output2ID != "") function.output2 = searchByParameterId(Convert.ToInt32(Output2ID));
                        if (Output3ID != "None" && Output3ID != "") function.output3 = searchByParameterId(Convert.ToInt32(Output3ID));
                        if (Output4ID != "None" && Output4ID != "") function.output4 = searchByParameterId(Convert.ToInt32(Output4ID));

                        // Runs only after every input, output, edge and invert flag has been
                        // assigned, and before the function is stored.
                        function.configure();

                        widgets.Add(function);
						
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                    
                }

            }

            // Runs once after the loop, whether or not individual components failed.
            OnInitComplete();
        }

        /// <summary>
        /// Mirrors the configuration JSON by field name; Json.NET reads the numeric error value 0
        /// from the default into the string field as "0".
        /// </summary>
        private class PluginConfig
        {

            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;

        }

    }

}
