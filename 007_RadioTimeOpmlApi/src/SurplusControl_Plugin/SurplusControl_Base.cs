using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Net.Http;
using System.Diagnostics;
using Newtonsoft.Json;
using System.IO;

using GarvoTix;
using Logic.Components.EVE; //DLL with general functions

namespace SurplusControl_Plugin
{
	public class SurplusControl_Base : EVESuperBase
	{
		//Database variables
		public SQLite.SQLiteAsyncConnection db;
        private string sqliteDbFile;
		
		public int parameterID = -1;
        public bool firstRequest = true;

        //config params
        string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0," + "\"description\":\"SurplusControl_Plugin\",\"pluginStatus\":\"disabled\"}";
        private PluginConfig pluginConfig;

        private List<SurplusControl.widgetFunction> widgets = new List<SurplusControl.widgetFunction>();
        private bool alreadyStarted = false;

        private static readonly System.Globalization.NumberFormatInfo DecimalSeparatorFormat = new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };

        private class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
        }
 
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "SurplusControl_Base"; //This must be the same as the one in component.json
            company = "JALROVEX";
            originalUID = "SurplusControl_Base"; //This must be the same as the one in component.json
        }

        public override int start()
        {
            //path of configuration file and load it
            basePath = GarvoTix.PlugIn.exeFolder();
            configFileFolder = Path.Combine(basePath, "plugins", "SurplusControl", "config");

            // The config is read before the config folder is ensured to exist; the default JSON is
            // passed along for that case.
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

            //create config directory and db file if doesn't exist
            if (!System.IO.Directory.Exists(configFileFolder))
                System.IO.Directory.CreateDirectory(configFileFolder);
            sqliteDbFile = Path.Combine(configFileFolder, "plugindb.sqlite");

            // If opening the database fails, db stays null and start still reports 0.
            try
            {
				db = new SQLite.SQLiteAsyncConnection(sqliteDbFile);
            }
			catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            
            return 0;
        }

        /// <summary>
        /// Calling this method it informs the logic and allows it do further operations.
        /// Logic will not do anything until all plugins are ready
        /// </summary>
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            // Exceptions are only written to the console so they never reach the caller.
            try 
            {
         		EVEdebug("SurplusControl plugin Started", this);
		
            	startAfterComponentsReady();

	            //check if configuration was loaded correctly
	            if (pluginConfig != null)
		            EVEdebug("Configuration loaded", this);
	            else
		            EVEdebug("Configuration not found", this);
            }
            catch(Exception e1)
            {
    	        Console.WriteLine(e1.Message);
            }
        }
		
	    public override void updateComponentFromLogic(Component c)
        {
            //create component to store the pluginStatus and receive the changes
            if (c.uid == "SurplusControlOnOff")
            {
                // Values other than "true" or "false" leave the status unchanged, but the
                // configuration is still passed on and saved.
                if (c.value.ToString().ToLower() == "true")
                    pluginConfig.pluginStatus = "enabled";
                if (c.value.ToString().ToLower() == "false")
                    pluginConfig.pluginStatus = "disabled";
                // Routing through updateInfo keeps the switch, the in-memory config and the saved
                // file in step.
                updateInfo(JsonConvert.SerializeObject(pluginConfig));
            }
        }

        /// <summary>
        /// Method called when a configuration object is sent from EVE-UI
        /// </summary>
        /// <param name="json">received JSON configuration object</param>
        /// <returns></returns>
        public override string updateInfo(string json)
        {
			// Escaped quotes from the UI are turned into plain quotes before parsing, and this
			// unescaped text is also what gets saved below.
			json = json.Replace("\\\"", "\"");
            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);

            //set pluginStatus component
            if (pluginConfig.pluginStatus == "disabled")
            {
                Component compOnOff = PlugIn.globalComponentList.searchUID("SurplusControlOnOff");
                // The switch is only updated when it differs from the status, so the echo of a
                // change made through the switch does not write it again.
                if (compOnOff.value.ToString().ToLower() == "true")
                {
                    compOnOff.updateValue("false");
                }
            }
            else
            {
                Component compOnOff = PlugIn.globalComponentList.searchUID("SurplusControlOnOff");
                if (compOnOff.value.ToString().ToLower() == "false")
                {
                    compOnOff.updateValue("true");
                }   
            }

            PlugIn.savePluginConfig(configFileFolder, json);
            EVEdebug("New configuration saved", this);
            return "";
        }

        /// <summary>
        /// Method called from EVE-UI to load configuration details
        /// </summary>
        /// <returns>JSON configuration object</returns>
        public override string getInfo()
        {
            return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
        }
		
		private bool isMyComponent(Component c)
        {
        	//To be overwritten, if needed.
        	return true;
        }
        
        /// <summary>
        /// This method is called once a component from Logic has been added.
        /// </summary>
        /// <param name="c">The new component.</param>
        public override void addedComponentFromLogic(Component c)
        {
        }
		
		/// <summary>
        /// Startup method, called once all components are ready.
        /// </summary>
        public override void startAfterComponentsReady()
        {
            // Widgets are built only once, so a second call cannot add duplicate widgets.
            if(alreadyStarted)
                return;
           			
            alreadyStarted = true;
            
            // Only components assigned to this plugin, by its lowercase key, are turned into
            // widgets.
            List<Component> compList = PlugIn.globalComponentList.findComponentsForSpecificPlugin("surpluscontrol");

            foreach (Component itAux in compList )
            {
                //Creating the SurplusControl widgets
                string myData = itAux.customData;
                // Any failure here skips only this component; the loop goes on with the rest.
                try
                {
                    dynamic jd = JsonConvert.DeserializeObject(myData);
                    // Components whose customData parses to null get no widget.
                    if ((jd != null))
                    {
                        SurplusControl.widgetFunction widget_aux = new SurplusControl.widgetFunction
                        {
                            baseObject = this,
                            mainComponent = (EVEInfo)itAux,
                            componentEnabled = (string)jd["componentEnabled"],
                            componentToControl = searchByParameterId((string)jd["componentToControl"]),
                            powerMeter = searchByParameterId((string)jd["powerMeter"]),
                            activator = searchByParameterId((string)jd["activator"]),
                            manual = searchByParameterId((string)jd["manual"])
                        };
                        try
                        {
                            // A missing value converts to 0, while non-numeric text throws and is
                            // ignored, leaving the widget's own value for that level.
                            widget_aux.offLevel = Convert.ToInt32((string)jd["offLevel"]);
                        }
                        catch { }
                        try
                        {
                            widget_aux.onLevel = Convert.ToInt32((string)jd["onLevel"]);
                        }
                        catch { }
                        try
                        {
                            widget_aux.keepOn = Convert.ToInt32((string)jd["keepon"]);
                        }
                        catch { }
                        widget_aux.offLevelComponent = searchByParameterId((string)jd["offLevelComponent"]);
                        widget_aux.onLevelComponent = searchByParameterId((string)jd["onLevelComponent"]);
                        
                        // Configuration runs before the widget is added, so a widget whose
                        // configure() throws is never kept.
                        widget_aux.configure();
                        widgets.Add(widget_aux);
                    }
                }
                catch
                {
                    EVEdebug("Error checking input parameters", null);
                }
            }
            
			// Init completion is signalled even if some widgets failed to build.
			OnInitComplete();
        }
    }
}
