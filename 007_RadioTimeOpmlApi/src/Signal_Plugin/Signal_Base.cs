using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Reflection;

using GarvoTix;
using Logic.Components.EVE;
using Newtonsoft.Json;


namespace Signal_Plugin
{

	// If you want that logic calls your component you must build a dll and copy it to plugins folder in logic
	[Export(typeof(GarvoTix.Component))]
	public class Signal_Base : Logic.Components.EVE.EVESuperBase
	{
	
		// Global VARS
        public int parameterID = -1;
        public bool firstRequest = true;

		// DEFAULT CONFIG (IF FILE CONFIG DOES NOT FIND)
		private string defaultConfig = "{\"configFileVersion\":\"1.0\"," +
		    "\"error\":0," +
			"\"description\":\"Signal_Plugin\"," +
		    "\"pluginStatus\":\"disabled\"}";     

		private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };
	
		// Info plugin class
		private class PluginConfig
		{
			public string configFileVersion = null;
			public string error = null;
			public string description = null;
            public string pluginStatus = null;
        }

        private PluginConfig pluginConfig;

		private List<Signal.widgetFunction> widgets = new List<Signal.widgetFunction>();
		
		// Define unique UID, Company, Author, etc.
		public override void setComponentInitVar()
		{
			base.setComponentInitVar();
			
			name = "Signal_Base";
			company = "JALROVEX";
			originalUID = "Signal_Base";
			
		}

	
		public override int start()
		{
			// LOAD CONFIG (PATH folder config of logic plugin folder)
			basePath = GarvoTix.PlugIn.exeFolder();

            configFileFolder = Path.Combine(basePath, "plugins", "Signal", "config");
            // The config is read before the folder is checked, so the folder is created afterwards
            // for the later save in updateInfo.
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

            // If the PATH does not exit, create it
            if (!Directory.Exists(configFileFolder))
                Directory.CreateDirectory(configFileFolder);
            

			return 0;
		}

        private bool alreadyStarted = false;
		
		// Executed when all EVE components are ready (loaded)

		public override void EVEcomponentsReady(object s = null, EventArgs e = null) 
		{
            try
            {
                EVEdebug("Signal plugin Started", this);

                // I cant make it works after initcomplete from logic, so I use a flag to wait components pre-created by user
              
                startAfterComponentsReady();

                // Logged after the functions are built, so a missing config does not stop them
                // from being created.
                if (pluginConfig != null)
                    EVEdebug("Configuration loaded", this);
                else
                    EVEdebug("Configuration not found", this);
            }
            catch (Exception e2)
            {
                // Errors here are only written to the console, not to the EVE debug log.
                Console.WriteLine(e2.Message);
            }
		}

		// Used if Logic changes (from inside)
		// This is used for update a logic component
		public override void updateComponentFromLogic(Component c)
		{
			if (c.uid=="SignalOnOff")
			{
                // Switch (on / off)
                if (c.value.ToString().ToLower() == "true")
                {
                   pluginConfig.pluginStatus = "enabled";
                }
                if (c.value.ToString().ToLower() == "false")
				{
                    pluginConfig.pluginStatus = "disabled";
                }

                // This goes through updateInfo so the status is also saved. The switch already
                // holds the new value, so the checks there call no updateValue.
                updateInfo(JsonConvert.SerializeObject(pluginConfig));
			}
		}

        // Used for  LogicDll -> Plugin (Remember Info -> Plugin using POST)
        public override string updateInfo(string json)
		{
			// The incoming JSON may arrive with escaped quotes; turning \" back into " lets it
			// deserialize, and the unescaped text is what gets saved to the config file below.
			json = json.Replace("\\\"", "\"");
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);



            //PUT switch logic OnOff lights ON/OFF
            if (pluginConfig.pluginStatus == "disabled")
            {
                Component c = PlugIn.globalComponentList.searchUID("SignalOnOff");
                if (c.value.ToString().ToLower() == "true")
                {
                    c.updateValue("false");               
                }
            }
            else
            {
                Component c = PlugIn.globalComponentList.searchUID("SignalOnOff");
                if (c.value.ToString().ToLower() == "false")
                {
                    c.updateValue("true");
                }
            }


            PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);


			return "";
		}

        public override string getInfo()
		{
            // Read the configuration file
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }
		
		bool isMyComponent(Component c)
		{			
			return true;
		}

        public override void addedComponentFromLogic(Component c)
		{			
		}


         /**
		*  SIGNAL PLUGIN
		*/

        public override void startAfterComponentsReady()
        {
            // The function list is built only once; calling this again would add every function to
            // the list a second time.
            if (alreadyStarted)
                return;
            alreadyStarted = true;

            // Only components assigned to the "Signal" plugin are read; each holds its settings as
            // JSON in customData.
            List<Component> cmplist = PlugIn.globalComponentList.findComponentsForSpecificPlugin("Signal");
            foreach (Component c in cmplist)
            {
                // Para cada elemento comprobar los parámetros (compatibles con cada tipo)
                // {	"Operation":"Speed",	"Input":"3720",	"inputValidTimeOn":"",	"inputValidTimeOff":"",	"outputOnDelay":"",	"outputOffDelay":"",	"outputOnTimer":"1",	"outputOffTimer":"2",	"Output":"3729"	}
                // {	"Operation":"Passthrough",		"Edge":"BothEdges",	"Input":"None",	"Output":"3734",	"inputValidTimeOn":"",	"inputValidTimeOff":"",	"outputOnDelay":"",	"outputOffDelay":"",	"outputOnTimer":"",	"outputOffTimer":"" }
                string viewJson = c.customData;

                // A non-numeric value throws here and skips only this component; the loop goes on
                // with the next one.
                try
                {
                    dynamic viewDynamicJson = JsonConvert.DeserializeObject(viewJson);
                                    
                    if(viewDynamicJson != null)
                    {
    
                        // Crear el objeto con sus parámetros
                        Signal.widgetFunction newFunction = new Signal.widgetFunction
                        {
                            baseObject = this,
                            mainComponent = c
                        };
                        newFunction.operation = (string)viewDynamicJson["Operation"];
                        string inputId = (string)viewDynamicJson["Input"];
                        string outputId = (string)viewDynamicJson["Output"];
                        string inputValidTimeOn = (string)viewDynamicJson["inputValidTimeOn"];
                        string inputValidTimeOff = (string)viewDynamicJson["inputValidTimeOff"];
                        string outputOnDelay = (string)viewDynamicJson["outputOnDelay"];
                        string outputOffDelay = (string)viewDynamicJson["outputOffDelay"];
                        string outputOnTimer = (string)viewDynamicJson["outputOnTimer"];
                        string outputOffTimer = (string)viewDynamicJson["outputOffTimer"];

                        // Tiempos en segundos, se guardan en milisegundos
                        if (inputValidTimeOn != "")
                            newFunction.inputValidTimeOn = Convert.ToInt64(inputValidTimeOn) * 1000L;
                        if (inputValidTimeOff != "")
                            newFunction.inputValidTimeOff = Convert.ToInt64(inputValidTimeOff) * 1000L;
                        if (outputOnDelay != "")
                            newFunction.outputOnDelay = Convert.ToInt64(outputOnDelay) * 1000L;
                        if (outputOffDelay != "")
                            newFunction.outputOffDelay = Convert.ToInt64(outputOffDelay) * 1000L;
                        if (outputOnTimer != "")
                            newFunction.outputOnTimer = Convert.ToInt64(outputOnTimer) * 1000L;
                        if (outputOffTimer != "")
                            newFunction.outputOffTimer = Convert.ToInt64(outputOffTimer) * 1000L;

                        newFunction.edge = (string)viewDynamicJson["Edge"];

                        // "None" means no link. A missing key is null, not "None", so it is
                        // converted to 0 and searched for.
                        if (inputId != "None")
                            newFunction.input = searchByParameterId(Convert.ToInt32(inputId));
                        if (outputId != "None")
                            newFunction.output = searchByParameterId(Convert.ToInt32(outputId));

                        // Configurar en base a lo que haya    
                    
                        newFunction.configure();
                        // Only added once configure() has returned without throwing.
                        widgets.Add(newFunction);
                        
                    }
                }
                
                catch(Exception)
                {
                    EVEdebug("Error checking input parameters", null);
                }

            }

            // Runs once, after every component has been tried, whether or not some failed.
            OnInitComplete();
        }

	}
}
