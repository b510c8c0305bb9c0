/*
 * Plugin entry object for the weekly calendar. start must run first: it sets the config folder
 * under the executable folder, loads the config JSON into pluginConfig and sets the SQLite file
 * path. EVEcomponentsReady then calls startAfterComponentsReady, which opens the database and
 * builds one timer-driven widgetFunction per component assigned to the "WeekCalendar" plugin.
 * Changes to the WeekCalendarOnOff component flip pluginStatus and pass through updateInfo, which
 * keeps that switch and the saved config file in step.
 */
using System;
using System.IO;
using System.Reflection;
using GarvoTix;
using Mono.Data.Sqlite;
using Logic.Components.EVE;
using Newtonsoft.Json;
using Logic.Components;
using WeekCalendar;

namespace WeekCalendar_Plugin
{
	public class WeekCalendar_Base : EVESuperBase
	{
		public int parameterID = -1;
		public bool firstRequest = true;
		public SqliteConnection sqliteConnection;

		private static readonly System.Globalization.NumberFormatInfo DecimalSeparatorFormat = new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };
		private string sqliteDbFile;
		/// <summary>
		/// Passed as the default text to PlugIn.loadPluginConfig in both start and getInfo; with it
		/// the plugin starts with pluginStatus "disabled".
		/// </summary>
		private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0," +
			"\"description\":\"WeekCalendar_Plugin\",\"pluginStatus\":\"disabled\"}";
		private class PluginConfig
		{
			public string configFileVersion = null;
			public string error = null;
			public string description = null;
			public string pluginStatus = null;
		}
		/// <summary>
		/// Null until start deserializes the config; EVEcomponentsReady reports whether it is still
		/// null, and updateComponentFromLogic writes to it without a check.
		/// </summary>
		private PluginConfig pluginConfig;

		public override void setComponentInitVar()
		{
			base.setComponentInitVar();

			name = "WeekCalendar_Base";
			company = "JALROVEX";
			originalUID = "WeekCalendar_Base";
		}

		public override int start ()
		{
			basePath = GarvoTix.PlugIn.exeFolder();
			configFileFolder = Path.Combine(basePath, "plugins", "WeekCalendar", "config");
			pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));
			if (!Directory.Exists(configFileFolder)) Directory.CreateDirectory(configFileFolder);
			sqliteDbFile = Path.Combine(configFileFolder, "plugindb.sqlite");

			return 0;
		}

		/// <summary>
		/// Widgets are started before the configuration check, so they run whether or not a config
		/// was loaded.
		/// </summary>
		public override void EVEcomponentsReady(object s = null, EventArgs e = null)
		{
			EVEdebug("WeekCalendar plugin Started", this);
			startAfterComponentsReady();
			if (pluginConfig != null)
				EVEdebug("Configuration loaded", this);
			else
				EVEdebug("Configuration not found", this);
		}

		/// <summary>
		/// Only the WeekCalendarOnOff component is handled, with its value compared
		/// case-insensitively. A value other than true or false leaves pluginStatus unchanged, but
		/// the config is still serialized and sent through updateInfo, which saves it again.
		/// </summary>
		public override void updateComponentFromLogic(Component c)
		{
			if (c.uid == "WeekCalendarOnOff")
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

		/// <summary>
		/// Escaped quotes are turned back into plain ones before parsing, so text such as
		/// {\"pluginStatus\":\"enabled\"} becomes valid JSON. Only the exact status "disabled"
		/// counts as off; any other value switches WeekCalendarOnOff on. updateValue is called only
		/// when the switch differs from the status. The unescaped text is what gets saved.
		/// </summary>
		public override string updateInfo(string json)
		{
			json = json.Replace("\\\"", "\"");
			pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);

			if (pluginConfig.pluginStatus == "disabled")
			{
                Component WeekCalendarOnOff = PlugIn.globalComponentList.searchUID("WeekCalendarOnOff");
				if (WeekCalendarOnOff.value.ToString().ToLower() == "true")
				{
					WeekCalendarOnOff.updateValue("false");
				}
			}
			else
			{
				Component WeekCalendarOnOff = PlugIn.globalComponentList.searchUID("WeekCalendarOnOff");
				if (WeekCalendarOnOff.value.ToString().ToLower() == "false")
				{
					WeekCalendarOnOff.updateValue("true");
				}
			}
			PlugIn.savePluginConfig(configFileFolder, json);
			EVEdebug("New configuration saved", this);
			return "";
		}

		/// <summary>
		/// Returns the text stored on disk, not the in-memory pluginConfig.
		/// </summary>
		public override string getInfo()
		{
			return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
		}

		private bool isMyComponent(Component c)
		{
			return true;
		}

		public override void addedComponentFromLogic(Component c)
		{

		}

		/// <summary>
		/// Creates the database file when it is missing, then opens it with a 3000 ms busy timeout
		/// and makes sure the components_stats table exists. On any exception the error is logged
		/// and null is returned, so callers must handle a null connection.
		/// </summary>
		public SqliteConnection getSqliteConnection()
		{
			SqliteConnection sqL = null;

			if (!File.Exists(sqliteDbFile))
			{
				try
				{
					SqliteConnection.CreateFile(sqliteDbFile);

					sqL = new SqliteConnection("URI=file:" + sqliteDbFile + ",version=3,busy_timeout=3000");
					sqL.Open();

					string sqr = "create table if not exists  components_stats (uid VARCHAR(30) PRIMARY KEY, WeekCalendar INTEGER(10) default 0, timer WeekCalendar(15) default 0)";
					var commandCS = sqL.CreateCommand();
					commandCS.CommandText = sqr;
					int Rowaffected = commandCS.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					if (sqL != null) sqL.Close();
					sqL = null;
					EVEdebug("error creating Sqlite database: " + ex.Message, this);
					Console.WriteLine(ex.Message);
				}
			}
			else
			{
				try
				{
					sqL = new SqliteConnection("URI=file:" + sqliteDbFile + ",version=3,busy_timeout=3000");
					sqL.Open();

					string sqr = "create table if not exists components_stats (uid VARCHAR(30) PRIMARY KEY, WeekCalendar INTEGER(10) default 0, timer WeekCalendar(15) default 0)";
					var commandCS = sqL.CreateCommand();
					commandCS.CommandText = sqr;
					int Rowaffected = commandCS.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					sqL.Close();
					sqL = null;
					EVEdebug("error connecting to Sqlite database: " + ex.Message, this);
					Console.WriteLine(ex.Message);
				}
			}
			return sqL;
		}

		/// <summary>
		/// Makes startAfterComponentsReady run only once, even if components become ready more than
		/// once.
		/// </summary>
		private bool alreadyStarted = false;

		/// <summary>
		/// Holds a reference to each configured widget, so the timer owned by each one stays
		/// reachable.
		/// </summary>
		private System.Collections.Generic.List<widgetFunction> widgets = new System.Collections.Generic.List<widgetFunction>();

		public override void startAfterComponentsReady()
		{
			if (alreadyStarted) return;

			alreadyStarted = true;

			sqliteConnection = getSqliteConnection();

			System.Collections.Generic.List<Component> list = PlugIn.globalComponentList.findComponentsForSpecificPlugin ("WeekCalendar");
			// Each component's customData is parsed on its own. An exception is logged and skips
			// only that component, and JSON that parses to null is skipped silently.
			foreach (Component c in list) 
			{
				string jsonInputParameters  = c.customData;
				//Check parameters in input
				try
				{
					dynamic deserialized = Newtonsoft.Json.JsonConvert.DeserializeObject(jsonInputParameters);
					
					if(deserialized != null)
					{
						widgetFunction r = new widgetFunction();
						r.baseObject = this;
						r.mainComponent = (EVEInfo)c;
						// The value "None" means no switch is linked. In that case change stays
						// null, and the widget's hourly check then does nothing.
						string changeID = Convert.ToString(deserialized["change"]);
						if(changeID!="None")
							r.change = (EVESwitch)PlugIn.globalComponentList.searchUID("EVESwitch"+changeID);
						string weekData = Convert.ToString(deserialized["weekData"]);
						// The widget reads one character per hour of the week at position
						// day*24+hour, with Monday as day 0. For example, Tuesday 14:00 gives
						// (2+6)%7=1, then 1*24+14=38. The highest index is 167, and "0" switches
						// off while anything else switches on.
						r.calendarioSettimanale = weekData;
						// Starts a 60-second timer; the widget acts only on ticks that fall at
						// minute 0.
						r.configure();
						widgets.Add(r);
					}

				}
				catch
				{
					EVEdebug("Error checking input parameters", null);
				}
           }
        }
	}
}
