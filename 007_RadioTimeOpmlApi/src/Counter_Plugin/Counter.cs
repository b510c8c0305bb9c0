using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using System.Web;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Net.Sockets;
using System.Globalization;
using Logic;
using Logic.Components.EVE;
using GarvoTix.Components;
using GarvoTix;
using System.Timers;
using Newtonsoft.Json;
using SQLite;

namespace Counter_Plugin
{
	public class Counter_Base : Logic.Components.EVE.EVESuperBase
	{
		private class PluginConfig
		{																								// "attr":
			public string configFileVersion = null;														// configFileVersion
			public string error = null;																		// error
			public string description = null;																// description
			public string pluginStatus = null;
		}

		/// <summary>
		/// Fixed "." decimal and "," group separators, independent of the server culture.
		/// </summary>
		private static readonly NumberFormatInfo DecimalSeparatorFormat =
		new NumberFormatInfo() {
			NumberDecimalSeparator = ".",
			NumberGroupSeparator = ","
		};

		public SQLite.SQLiteAsyncConnection db;													// database
		public int parameterID = -1;																	// id to find dtafrom database
		public bool firstRequest = true;
		private string sqliteDbFile;																	// file to save in DB
		private PluginConfig pluginConfig;
		/// <summary>
		/// Used when no config file is found; the plugin starts disabled.
		/// </summary>
		private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"counter_Plugin\",\"pluginStatus\":\"disabled\"}";
		private List<Counter.widgetFunction> widgets = new List<Counter.widgetFunction>();

		// The following variables must be here: they are load or save in setting file and retreive on logic vars		
		// TWEAK FROM PLUGIN
		public override void setComponentInitVar()
		{
			base.setComponentInitVar();

			name = "Counter_Base"; company = "JALROVEX";																			// name that can be recognized from logic
			originalUID = "Counter_Base";																					// name that can be recognized from logic
		}

		private bool alreadyStarted = false;
		// The plugin start here when it detect is component defined and activated
		public override int start()
		{
			// Entry assembly is the host server, so paths resolve under its folder rather than the
			// plugin DLL's.
			basePath = GarvoTix.PlugIn.exeFolder();

			// Load info from config file
			configFileFolder = Path.Combine(basePath, "plugins", "Counter", "config");											// returning the configuration folder		
			pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

			if (!Directory.Exists(configFileFolder)) // Create if does not exist
				Directory.CreateDirectory(configFileFolder);


			// Prepare the sqlite database
			sqliteDbFile = Path.Combine(configFileFolder, "plugindb.sqlite");

			try {
						// Second argument false keeps sqlite-net from storing DateTime values as
						// ticks.
						db = new SQLiteAsyncConnection(sqliteDbFile, false);
				} catch (Exception error) {
					Console.WriteLine (error.Message);
					Console.WriteLine (error.StackTrace);
				}

			return 0;
		}

		// Init plugin after its own components ready
		public override void EVEcomponentsReady(object s = null, EventArgs e = null)
		{
			try {

				EVEdebug("Counter plugin Started", this);

				startAfterComponentsReady();

				if (pluginConfig != null)
					EVEdebug("Configuration loaded", this);
				else
					EVEdebug("Configuration not found", this);
			} catch (Exception error) {
				Console.WriteLine (error.Message);
			}		
		}

		// Update from logic
		public override void updateComponentFromLogic(Component c)
		{
			// Only the CounterOnOff switch changes the plugin status.
			if (c.uid == "CounterOnOff") {
				if (c.value.ToString().ToLower () == "true") {
					pluginConfig.pluginStatus = "enabled";
					}
				if (c.value.ToString().ToLower () == "false") {
					pluginConfig.pluginStatus = "disabled";
					}
				// Round-trips through updateInfo, which saves the file and syncs CounterOnOff; the
				// switch already holds the matching value, so updateValue is not called again.
				// Values other than true or false leave the status as is but still re-save the
				// config.
				updateInfo(JsonConvert.SerializeObject(pluginConfig));
			}
		}

		// WEB INTERFACE
		// Update from web page plugin configuration
		public override string updateInfo(string json)
		{
			string errorMessage = "";

			// Web page sends JSON with escaped quotes; unescaping here lets it deserialize, and
			// the unescaped text is also what gets saved to the config file.
			json = json.Replace ("\\\"", "\"");

			pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);

			// Matchit with component from Logic
			if (pluginConfig.pluginStatus == "disabled") {
				Component c = PlugIn.globalComponentList.searchUID ("CounterOnOff");
				// Compared lower-cased, so "True" and "TRUE" count as true; the switch is only
				// updated when it disagrees with the status.
				if (c.value.ToString ().ToLower () == "true") {
					c.updateValue ("false");
				}
			} else {
				Component c = PlugIn.globalComponentList.searchUID ("CounterOnOff");
				if (c.value.ToString ().ToLower () == "false") {
					c.updateValue ("true");
				}
			}

			// Write configuration file
			PlugIn.savePluginConfig (configFileFolder, json);

			EVEdebug ("New configuration saved", this);

			return errorMessage;
		}

		// WEB INTERFACE
		// Load configuration from web interface
		public override string getInfo()
		{
			return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
		}

		// Check again if component is the one we reading
		private bool isMyComponent(Component c)
		{
			return true;
		}

		public override void addedComponentFromLogic(Component c)
		{

		}
			
		public override void startAfterComponentsReady()
		{

			// Runs once only, so widgets are not built and added twice if this is reached again.
			if (alreadyStarted)
				return;

			alreadyStarted = true;

			// Blocks until the record table exists, so the widgets' configure can insert their rows.
			db.CreateTableAsync<Counter.widgetFunction.recordData>().Wait();

			List<Component> nameList;

			nameList = PlugIn.globalComponentList.findComponentsForSpecificPlugin ("Counter");

			foreach (Component component in nameList)
			{
				string customData = component.customData;
				// A component whose customData fails to parse or resolve is skipped; the remaining
				// components are still processed.
				try {
					dynamic read = JsonConvert.DeserializeObject<dynamic>(customData);
					if (read != null) {
						Counter.widgetFunction w = new Counter.widgetFunction();
						w.baseObject = this;
						w.mainComponent = (EVEInfo)component;										// this componnet
						string resetNumberCounterId = (string)read["resetNumberCounter"];
						string numberCounterId = (string)read["numberCounter"];
						string resetTimeCounterId = (string)read["resetTimeCounter"];
						string timeCounterId = (string)read["timeCounter"];
						string componentToCountId = (string)read["componentToCount"];
						string secondsId = (string)read["seconds"];
						w.infoFormat = (string)read["textFormat"];
						// Component UIDs are the class name prefixed to the ID stored in
						// customData, e.g. "EVESwitch" + "12" gives "EVESwitch12".
						w.component = (EVESwitch)PlugIn.globalComponentList.searchUID("EVESwitch" + componentToCountId);
						w.resetNumberCounter = (EVESwitchRelease)PlugIn.globalComponentList.searchUID("EVESwitchRelease" + resetNumberCounterId);
						w.numberCounter = (EVEInfo)PlugIn.globalComponentList.searchUID("EVEInfo" + numberCounterId);
						w.resetTimeCounter = (EVESwitchRelease)PlugIn.globalComponentList.searchUID("EVESwitchRelease" + resetTimeCounterId);
						w.timeCounter = (EVEInfo)PlugIn.globalComponentList.searchUID("EVEInfo" + timeCounterId);
						w.seconds = (EVEInfo)PlugIn.globalComponentList.searchUID("EVEInfo" + secondsId);
						// A widget is added to the list only after configure returns without
						// throwing.
						w.configure();
						widgets.Add(w);
						}
				} catch (Exception) {
					EVEdebug("Error checking input parameters", null);
				}
			}
			OnInitComplete();
		}
	}


	// Counter plugin
	// ****************************************************************************
	// ****************************************************************************
	public class Counter_Plugin : PlugIn
	{
		
		// *******************************************************************
		// COMPONENTS
		// *******************************************************************
		public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
		{
			Component c = null;

			// A null or empty UID gets a fresh GUID.
			if (componentUID == null || componentUID == "")
				componentUID = System.Guid.NewGuid().ToString();

			// Upper-casing makes the class match case-insensitive; cclass is stored upper-cased.
			componentClass = componentClass.ToUpper();

			switch (componentClass)
			{
				case "COUNTER_BASE":
					c = new Counter_Base(); break;
			}

			if (c != null)
			{
				// init runs before the properties are set, so values assigned below are not
				// overwritten by it.
				c.init(this);
				c.parameters = par;
				c.plugin = this;
				c.name = componentName;
				c.uid = componentUID;
				c.cclass = componentClass;
			}
			return c;
		}

		// NEW PLUGIN ARCHITECTURE

		public override string Setup(out ComponentList comp)
		{
			UID = "Counter Plugin";
			name = "Counter";
			Component c = newComponent("Counter_Base", null, "Counter_Base", "");
			componentList.Add(c);
			Component co = new GarvoTix.Components.Switch(this, "CounterOnOff", "CounterOnOff");
			c.subComponents.Add(co);

			comp = componentList;
			// Started after comp is assigned, so the component list is already handed back when
			// start runs.
			c.start ();

			externalEditing = true;
			// Any failure reading plugin properties is ignored and leaves the remaining fields
			// unset.
			try {
				version = PlugIn.readPropertyFromJson("Counter", "version");
				iconPath = PlugIn.readPropertyFromJson("Counter", "icon");
				initScript = PlugIn.readPropertyFromJson("Counter", "initscript");
				configScript = PlugIn.readPropertyFromJson("Counter", "configscript");
			} catch {
			}

			// Return Xml description
			return "\r\n            <Plugin>\r\n              <FirstName status=\"required\">Jim</FirstName>\r\n              <LastName status=\"required\">Smith</LastName>\r\n            </Plugin>\r\n            ";
		}

		// This procedure is called when plugin isi loaded in memory
		public override int Init()
		{
			base.Init();

			UID = "Counter Plugin";
			name = "Counter Plugin";

			return 0;
		}

		// This procedure is called in the subscribe thread loop
		public override int Execute()
		{
			return 0;
		}
		// This procedure is called when plugin is released from memory
		public override int Term()
		{
			return 0;
		}

		public override string GetXmlDescription()
		{
			string description = "<plugin title='Counter Plugin' v='0.0.1'>";
			description += "</plugin>";
			return description;
		}
	}
}
