/*
 * Runs a calculator plugin inside the EVE component host: it loads a JSON config, keeps an on/off
 * switch component in step with that config, and opens a SQLite file holding a components_stats
 * table. It also builds calculator widget functions from every logic component assigned to
 * "Calculator". The host calls start first to set up paths and load the config. Once
 * EVEcomponentsReady runs, the plugin waits for the recorder plugin to finish its own init. After
 * that, R_InitComplete opens the database and builds the widgets exactly once.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Reflection;
using System.Net.Http;
using System.Net.Http.Headers;
using Logic.Components.EVE;
using System.Globalization;
using Mono.Data.Sqlite;
using GarvoTix;

namespace Calculator_Plugin
{
	public class Calculator_Base: EVESuperBase{
		
		#region Globals
		
		// GLOBAL VARIABLES

		public int parameterID = -1;
		public bool firstRequest = true;
		static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };
		
		#endregion
		
		#region CONFIGFILE
		
		/// <summary>
		/// Shape of the JSON config; Json.NET turns the numeric "error":0 of the default into the
		/// string "0".
		/// </summary>
		class PluginConfig{
			
			public string configFileVersion = null;
			public string error = null;		
			public string description = null;
			public string pluginStatus = null;
		}
			
		
		/// <summary>
		/// Fallback handed to PlugIn.loadPluginConfig both in start and in getInfo; it starts the
		/// plugin disabled.
		/// </summary>
		string defaultConfig = @"{""configFileVersion"":""1.0"",""error"":0,""description"":""Calculator_Plugin"",""pluginStatus"":""disabled""}";
		private PluginConfig pluginConfig;
		#endregion
		#region INIT

		public override void setComponentInitVar ()
		{
			// NECESSARY INIT VARS
			base.setComponentInitVar ();
			// originalUID is the key other plugins use with searchOriginalUID, as this class does
			// for "Recorder_Base".
			name= "Calculator_Base";
			company = "JALROVEX";
			originalUID = "Calculator_Base";
			// END NECESSARY INIT VARS
		}
		public Mono.Data.Sqlite.SqliteConnection sqliteConnection;
		private string sqliteDbFile;

		public override int start ()
		{
			// MANDATORY INIT WITH NO CHANGES
			basePath = GarvoTix.PlugIn.exeFolder();
			configFileFolder = Path.Combine (basePath, "plugins", "Calculator", "config");  // config go here
			
			// The config is read before the folder is created, so the first run depends on the
			// default text.
			pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));
			
			// Check if config dir exists
			if (!Directory.Exists(configFileFolder)) {
				Directory.CreateDirectory(configFileFolder);
			}
			// Only the path is fixed here; the database file itself is created lazily by
			// getSqliteConnection.
			sqliteDbFile=Path.Combine (configFileFolder, "plugindb.sqlite");	
			
			return 0;
			// END MANDATORY INIT WITH NO CHANGES
		}
		#endregion						
				
		#region STARTS
			
		/// <summary>
		/// Runs when the recorder plugin reports init complete, or directly if it already had.
		/// </summary>
		public void R_InitComplete(object s=null, EventArgs e = null)
		{
			startAfterComponentsReady ();
			OnInitComplete();
			if (pluginConfig != null) {
				EVEdebug("Configuration loaded",this);
			}else{
				EVEdebug("Configuration not found",this);
			}
		}
		
		
		public override void EVEcomponentsReady(object s = null, EventArgs e = null){
			
			EVEdebug("Calculator plugin Started",this);						
			
			// Recorder component handle
			Recorder_Plugin.Recorder_Base rec=(Recorder_Plugin.Recorder_Base)PlugIn.globalComponentList.searchOriginalUID ("Recorder_Base");
			// Subscribing first and then checking initCompleted catches an event that fired before
			// this handler existed; alreadyStarted keeps a double call from rebuilding the
			// widgets.
			rec.InitComplete += new EVESuperBase.ChangedEventHandler (R_InitComplete);

			if (rec.initCompleted) R_InitComplete ();
		}
		
		public override void updateComponentFromLogic(Component c){
			
				// Matching is case-insensitive, and any value other than true/false leaves the
				// status unchanged but still saves the config.
				if(c.uid=="CalculatorOnOff"){
				if(c.value.ToString().ToLower()=="true")
				{
					pluginConfig.pluginStatus="enabled";
				}
				if(c.value.ToString().ToLower()=="false")
				{
					pluginConfig.pluginStatus="disabled";
				}
				updateInfo(JsonConvert.SerializeObject(pluginConfig));
			}
		}
				       		
		public override string updateInfo(string json){
			// Unescapes quotes so JSON that arrives escaped inside a string still parses.
			json = json.Replace ("\\\"", "\"");			
			pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);

			// Every status other than exactly "disabled" counts as enabled, and the switch is only
			// updated when it disagrees.
			if(pluginConfig.pluginStatus=="disabled")
			{
				Component c1=PlugIn.globalComponentList.searchUID ("CalculatorOnOff");
				if(c1.value.ToString().ToLower()=="true")
				{
					c1.updateValue("false");
				}
			} else{
				
				Component c=PlugIn.globalComponentList.searchUID ("CalculatorOnOff");
				if(c.value.ToString().ToLower()=="false")
				{
					c.updateValue("true");
				}
			}
			
			// The received text is saved after unescaping, not the reserialized object.
			PlugIn.savePluginConfig (configFileFolder, json);
			EVEdebug("New configuration saved",this);
			return "";
				
		}
		
		public override string getInfo(){
			
				// Reads from disk each time, so it reflects the last updateInfo save.
				return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
		}

		private bool isMyComponent(Component c){
			bool isCalculatorComponent=true;
			
			return isCalculatorComponent;
		}
		
		public override void addedComponentFromLogic(Component c){

		}
			
		/// <summary>
		/// Returns an open connection or null. Both branches make sure components_stats exists, and
		/// busy_timeout lets a locked file be retried for up to 3000 ms.
		/// </summary>
		public SqliteConnection getSqliteConnection(){
						
			SqliteConnection sqlite_conn=null;
			if (!File.Exists (sqliteDbFile)) {
				try{
					// The file is created only when missing, so existing stats survive restarts.
					SqliteConnection.CreateFile(sqliteDbFile);
					
					sqlite_conn = new SqliteConnection ("URI=file:" + sqliteDbFile + ",version=3,busy_timeout=3000");
				    sqlite_conn.Open();
				    string query = "create table if not exists  components_stats (uid VARCHAR(30) PRIMARY KEY, Calculator INTEGER(10) default 0, timer Calculator(15) default 0)";
					IDbCommand sqlite_cmd=sqlite_conn.CreateCommand();
					sqlite_cmd.CommandText=query;
					int q=sqlite_cmd.ExecuteNonQuery();

			   } catch (Exception e) {
					if (sqlite_conn != null) sqlite_conn.Close();
                    sqlite_conn = null;

					EVEdebug("error creating Sqlite database: "+e.Message,this);
			        Console.WriteLine(e.Message);
			   }
			   
			}else{
				
			   try {
					sqlite_conn = new SqliteConnection ("URI=file:" + sqliteDbFile + ",version=3,busy_timeout=3000");
				    sqlite_conn.Open();
					string query = "create table if not exists components_stats (uid VARCHAR(30) PRIMARY KEY, Calculator INTEGER(10) default 0, timer Calculator(15) default 0)";
					IDbCommand sqlite_cmd=sqlite_conn.CreateCommand();
					sqlite_cmd.CommandText=query;
					int q=sqlite_cmd.ExecuteNonQuery();
					
			   } catch (Exception e) {
					sqlite_conn.Close();
                    sqlite_conn = null;
					EVEdebug("error connecting to Sqlite database: "+e.Message,this);
			        Console.WriteLine(e.Message);
			   }

			}
				return sqlite_conn;
		}

		
		/// <summary>
		/// Opens the database and turns each Calculator component's customData into a configured
		/// widget function, then raises the init event.
		/// </summary>
		public override void startAfterComponentsReady(){
			
			if (alreadyStarted)	{
					return;
			}else{
				alreadyStarted = true;
			}
			sqliteConnection=getSqliteConnection();//get sqlite connection
			List<Component> componentsFromLogic = PlugIn.globalComponentList.findComponentsForSpecificPlugin("Calculator");
			foreach (Component widgetInLogic in componentsFromLogic) {
				EVEParameter widgetParameter=(EVEParameter)widgetInLogic;
				string widgetJson=widgetInLogic.customData;
				try{
					// customData is expected to hold keys varA to varD, result, onrecordA to
					// onrecordD and Function.
					dynamic dfunc=JsonConvert.DeserializeObject(widgetJson);
					if (dfunc != null) {
						Calculator.widgetFunction wf=new Calculator.widgetFunction();
						wf.baseObject=this;
						wf.mainComponent=(EVEInfo)widgetInLogic;
						string varA=dfunc["varA"];	
						string varB=dfunc["varB"];	
						string varC=dfunc["varC"];	
						string varD=dfunc["varD"];	
						string result=dfunc["result"];	
						string record=dfunc["onrecordA"];	
						// A recording flag is set only for the text "true" in any case; a missing
						// key leaves it false.
						if (record!=null && record.ToLower()=="true") {
							wf.recA=true;
						}
						record=dfunc["onrecordB"];	
						if (record!=null && record.ToLower()=="true") {
							wf.recB=true;
						}
						record=dfunc["onrecordC"];	
						if (record!=null && record.ToLower()=="true") {
							wf.recC=true;
						}
						record=dfunc["onrecordD"];	
						if (record!=null && record.ToLower()=="true") {
							wf.recD=true;
						}
						string function=dfunc["Function"];	
						
						// "None" leaves the slot unset; otherwise the text is read as a parameter
						// id, and non-numeric text throws into the catch below.
						if(varA!="None") wf.varA=searchByParameterId(Convert.ToInt32(varA));
						if(varB!="None") wf.varB=searchByParameterId(Convert.ToInt32(varB));
						if(varC!="None") wf.varC=searchByParameterId(Convert.ToInt32(varC));
						if(varD!="None") wf.varD=searchByParameterId(Convert.ToInt32(varD));
						if(result!="None") wf.result=searchByParameterId(Convert.ToInt32(result));
						wf.function=function;
						// configure runs only after every input, the result and the function name
						// are assigned.
						wf.configure();
						widgets.Add(wf);
					}
				}catch(Exception ex) {
					EVEdebug("Error checking input parameters",null);
					Console.WriteLine(ex.Message);
					
				}
			}
			OnInitComplete();
		}
		#endregion					
		
		/// <summary>
		/// Configured widget functions, filled once by startAfterComponentsReady.
		/// </summary>
		private List<Calculator.widgetFunction>widgets=new List<Calculator.widgetFunction>();
		/// <summary>
		/// Guards startAfterComponentsReady against running twice.
		/// </summary>
		private bool alreadyStarted = false;

	}
}
