/*
 * Plugin component that loads a JSON settings file, opens a SQLite database in its config folder,
 * keeps an on/off switch component in step with the stored pluginStatus, and binds sixteen
 * keyboard keys to parameters. start() sets the paths, reads the settings and opens the database.
 * EVEcomponentsReady() then calls startAfterComponentsReady(), which reads the customData of every
 * component listed for "livetouch", resolves its cmp0..cmp15 ids into parameters, and installs a
 * keyboard hook that toggles or pulses the bound parameter. updateComponentFromLogic() and
 * updateInfo() share pluginConfig, and every change is written back through
 * PlugIn.savePluginConfig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GarvoTix;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using SQLite;
using Logic.Components.EVE;
using Logic.Components;

namespace LiveTouch_Plugin
{
	public class LiveTouch_Base : EVESuperBase
	{
		/// <summary>
		/// Created at most once, in startAfterComponentsReady; the null check there keeps the key
		/// handler from being subscribed a second time.
		/// </summary>
		private msHookKeyboard hook = null;
		/// <summary>
		/// Holds at most one parameter per key. Add is always guarded by ContainsKey, so the first
		/// component in processing order that resolves a slot keeps it.
		/// </summary>
		private Dictionary<EmsKey, EVEParameter> _parameters = new Dictionary<EmsKey, EVEParameter>();
		/// <summary>
		/// Opened in start(). If the constructor throws, the exception is only written to the
		/// console and this stays null.
		/// </summary>
		public SQLiteAsyncConnection db; // SQLite database instance
		private string sqliteDbFile; // SQLite database source file name
		public int parameterID = -1;
		public Boolean firstRequest = true;
		private PluginConfig pluginConfig;
		/// <summary>
		/// Fallback text handed to loadPluginConfig, so a plugin with no saved settings starts with
		/// pluginStatus "disabled".
		/// </summary>
		private string defaultConfig = @"{""configFileVersion"":""1.0"",""error"":0,""description"":""LiveTouch_Plugin"",""pluginStatus"":""disabled""}";
		/// <summary>
		/// Makes startAfterComponentsReady run its body only once, so the parameter map and the
		/// hook are built a single time however often it is called.
		/// </summary>
		private bool alreadyStarted = false;

		/// <summary>
		/// Field names match the JSON keys, so Newtonsoft maps them directly when reading and
		/// writing the settings.
		/// </summary>
		private class PluginConfig
		{
			public string configFileVersion = null;
			public string error = null;
			public string description = null;
			public string pluginStatus = null;
		}

		/// <summary>
		/// Calls the base first, then sets the identity fields this component reports.
		/// </summary>
		public override void setComponentInitVar ()
		{
			base.setComponentInitVar ();
			name = "LiveTouch_Base";
			company = "JALROVEX";
			originalUID = "LiveTouch_Base";
		}

		/// <summary>
		/// The settings are read before the database file path is set, so pluginConfig is already
		/// set even if opening the database fails. Returns 0 whether or not the connection was
		/// created.
		/// </summary>
		public override int start()
		{
			basePath = GarvoTix.PlugIn.exeFolder();
			configFileFolder = Path.Combine(basePath, "plugins", "LiveTouch", "config");
			// Deserializes whatever loadPluginConfig returns for this folder; defaultConfig is the
			// text it is given as the fallback.
			pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder,defaultConfig));
			if (!Directory.Exists(configFileFolder))
					Directory.CreateDirectory(configFileFolder);

			// The database file sits in the same folder as the settings file.
			sqliteDbFile = Path.Combine(configFileFolder, "plugindb.sqlite");
			try{
				// Under sqlite-net, the false argument makes DateTime values be stored as text
				// rather than as ticks.
				db = new SQLiteAsyncConnection(sqliteDbFile,false);
			}catch(Exception ex)
			{
				Console.WriteLine (ex.Message);
				Console.WriteLine (ex.StackTrace);
			}
			return 0;
		}

		/// <summary>
		/// Any exception here is caught and only its message is printed. The status log reports
		/// whether start() managed to deserialize a configuration.
		/// </summary>
		public override void EVEcomponentsReady (object s = null, EventArgs e = null)
		{
			try{
				EVEdebug ("LiveTouch plugin Started", this);
				startAfterComponentsReady ();
				if (pluginConfig != null)
					EVEdebug ("Configuration loaded", this);
				else
					EVEdebug ("Configuration not found", this);
			}catch(Exception ex)
			{
				Console.WriteLine (ex.Message);
			}
		}

		/// <summary>
		/// Reacts only to the "LiveTouchOnOff" component. The comparison ignores case, so "True"
		/// sets "enabled". Any value other than true or false leaves the status as it was, but the
		/// settings are still re-saved.
		/// </summary>
		public override void updateComponentFromLogic (Component c)
		{
			if (c.uid == "LiveTouchOnOff") {
				if (c.value.ToString ().ToLower() == "true") {
					pluginConfig.pluginStatus = "enabled";
				}
				if (c.value.ToString ().ToLower() == "false") {
					pluginConfig.pluginStatus = "disabled";
				}
				// Sends the change through updateInfo so that saving and switch syncing share one
				// path. The switch already holds the new value, so updateInfo finds it matching
				// and skips updateValue.
				updateInfo (JsonConvert.SerializeObject (pluginConfig));
			}
		}

		/// <summary>
		/// Any pluginStatus other than "disabled", including null, is treated as enabled and drives
		/// the switch to "true". Always returns an empty string.
		/// </summary>
		public override string updateInfo (string json)
		{
			// Unescapes quotes so escaped payloads parse. For example,
			// {\"pluginStatus\":\"disabled\"} becomes {"pluginStatus":"disabled"}.
			json = json.Replace ("\\\"", "\"");
			pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);
			if (pluginConfig.pluginStatus == "disabled") {
				// updateValue is only called when the switch disagrees with the new status, so a
				// matching switch is left untouched.
				Component g = PlugIn.globalComponentList.searchUID ("LiveTouchOnOff");
				if (g.value.ToString ().ToLower() == "true") {
					g.updateValue ("false");
				}
			} else {
				Component g = PlugIn.globalComponentList.searchUID ("LiveTouchOnOff");
				if (g.value.ToString ().ToLower() == "false") {
					g.updateValue ("true");
				}
			}

			// Saves the unescaped text exactly as received, not a re-serialized pluginConfig, so
			// any extra keys in it are kept in the file.
			PlugIn.savePluginConfig (configFileFolder, json);
			EVEdebug ("New configuration saved", this);
			return ("");
		}

		/// <summary>
		/// Returns the stored settings text, with defaultConfig as the fallback handed to the
		/// loader.
		/// </summary>
		public override string getInfo ()
		{
			return (PlugIn.loadPluginConfig (configFileFolder, defaultConfig));
		}

		public override void addedComponentFromLogic (Component c)
		{
		}

		/// <summary>
		/// Must run after all components exist, because it looks parameters up by id.
		/// EVEcomponentsReady is the caller shown.
		/// </summary>
		public override void startAfterComponentsReady ()
		{
			if (alreadyStarted)
				return;
			alreadyStarted = true;

			List<Component> parameters = PlugIn.globalComponentList.findComponentsForSpecificPlugin ("livetouch");
			// Reversed because slots are filled first-wins. After the reversal, components near
			// the end of the original list take precedence for each key.
			parameters.Reverse ();

			foreach (Component item in parameters) {
				string jsonString = item.customData;

				try{
					// Each customData is expected to be a JSON object whose "cmp0".."cmp15"
					// entries hold numeric parameter ids as strings. Invalid JSON or a null result
					// skips the component.
					dynamic Object = JsonConvert.DeserializeObject(jsonString);
					if (Object != null){

						// Slots map in order: cmp0 goes to Key1, cmp1 to Key2, and so on up to
						// cmp15 to Key16. A failed conversion or lookup is swallowed and leaves
						// the slot open for a later component.
						if (!_parameters.ContainsKey(EmsKey.Key1))
						{
							try{
								_parameters.Add(EmsKey.Key1, searchByParameterId (Convert.ToInt32((string)Object["cmp0"])));
							}catch{}
						}

						if (!_parameters.ContainsKey(EmsKey.Key2))
						{
							try{
								_parameters.Add(EmsKey.Key2, searchByParameterId (Convert.ToInt32((string)Object["cmp1"])));
							}catch{}
						}

						if (!_parameters.ContainsKey(EmsKey.Key3))
						{
							try{
								_parameters.Add(EmsKey.Key3, searchByParameterId (Convert.ToInt32((string)Object["cmp2"])));
							}catch{}
						}

						if (!_parameters.ContainsKey(EmsKey.Key4))
						{
							try{
								_parameters.Add(EmsKey.Key4, searchByParameterId (Convert.ToInt32((string)Object["cmp3"])));
							}catch{}
						}

						if (!_parameters.ContainsKey(EmsKey.Key5))
						{
							try{
								_parameters.Add(EmsKey.Key5, searchByParameterId (Convert.ToInt32((string)Object["cmp4"])));
							}catch{}
						}

						if (!_parameters.ContainsKey(EmsKey.Key6))
						{
							try{
								_parameters.Add(EmsKey.Key6, searchByParameterId (Convert.ToInt32((string)Object["cmp5"])));
							}catch{}
						}

						if (!_parameters.ContainsKey(EmsKey.Key7))
						{
							try{
								_parameters.Add(EmsKey.Key7, searchByParameterId (Convert.ToInt32((string)Object["cmp6"])));
							}catch{}
						}

						if (!_parameters.ContainsKey(EmsKey.Key8))
						{
							try{
								_parameters.Add(EmsKey.Key8, searchByParameterId (Convert.ToInt32((string)Object["cmp7"])));
							}catch{}
						}

						if (!_parameters.ContainsKey(EmsKey.Key9))
						{
							try{
								_parameters.Add(EmsKey.Key9, searchByParameterId (Convert.ToInt32((string)Object["cmp8"])));
							}catch{}
						}

						if (!_parameters.ContainsKey(EmsKey.Key10))
						{
							try{
								_parameters.Add(EmsKey.Key10, searchByParameterId (Convert.ToInt32((string)Object["cmp9"])));
							}catch{}
						}

						if (!_parameters.ContainsKey(EmsKey.Key11))
						{
							try{
								_parameters.Add(EmsKey.Key11, searchByParameterId (Convert.ToInt32((string)Object["cmp10"])));
							}catch{}
						}

						if (!_parameters.ContainsKey(EmsKey.Key12))
						{
							try{
								_parameters.Add(EmsKey.Key12, searchByParameterId (Convert.ToInt32((string)Object["cmp11"])));
							}catch{}
						}

						if (!_parameters.ContainsKey(EmsKey.Key13))
						{
							try{
								_parameters.Add(EmsKey.Key13, searchByParameterId (Convert.ToInt32((string)Object["cmp12"])));
							}catch{}
						}

						if (!_parameters.ContainsKey(EmsKey.Key14))
						{
							try{
								_parameters.Add(EmsKey.Key14, searchByParameterId (Convert.ToInt32((string)Object["cmp13"])));
							}catch{}
						}

						if (!_parameters.ContainsKey(EmsKey.Key15))
						{
							try{
								_parameters.Add(EmsKey.Key15, searchByParameterId (Convert.ToInt32((string)Object["cmp14"])));
							}catch{}
						}

						if (!_parameters.ContainsKey(EmsKey.Key16))
						{
							try{
								_parameters.Add(EmsKey.Key16, searchByParameterId (Convert.ToInt32((string)Object["cmp15"])));
							}catch{}
						}
					} 
				}catch{}
			}

			// The key handler is attached before Init() is called, so it is already in place when
			// the hook is initialized.
			if (hook == null) {
				hook = new msHookKeyboard ();
				// Keys with no bound parameter are ignored. For an EVESwitch, the handler writes
				// the opposite of the current boolean value (true gives 0, false gives 1). For an
				// EVESwitchRelease, it always writes 1. Parameters of any other type are left
				// unchanged.
				hook.onKeyPressed += (EmsKey key) => {
					switch (key)
					{
					case EmsKey.Key1:
						EVEParameter pPr1 = null;
						if (_parameters.TryGetValue(EmsKey.Key1,out pPr1)){
							// Example: a switch that reads true is set to 0, and pressing the key
							// again sets it back to 1.
							if (pPr1.EVEComponentType == EVEComponentTypes.EVESwitch){
								if (pPr1.getValueAsBoolean()){
									pPr1.updateValue(0,true);
								}else{
									pPr1.updateValue(1,true);
								}
							}else if (pPr1.EVEComponentType == EVEComponentTypes.EVESwitchRelease){
								// Only 1 is sent from here. Nothing in this handler writes the
								// release value back.
								pPr1.updateValue(1,true);
							}
						}
						break;
					// Key2 through Key16 repeat the Key1 logic, each on its own slot in
					// _parameters.
					case EmsKey.Key2:
						EVEParameter pPr2 = null;
						if (_parameters.TryGetValue(EmsKey.Key2,out pPr2)){
							if (pPr2.EVEComponentType == EVEComponentTypes.EVESwitch){
								if (pPr2.getValueAsBoolean()){
									pPr2.updateValue(0,true);
								}else{
									pPr2.updateValue(1,true);
								}

							}else if (pPr2.EVEComponentType == EVEComponentTypes.EVESwitchRelease){
								pPr2.updateValue(1,true);
							}
						}
						break;
					case EmsKey.Key3:
						EVEParameter pPr3 = null;
						if (_parameters.TryGetValue(EmsKey.Key3,out pPr3)){
							if (pPr3.EVEComponentType == EVEComponentTypes.EVESwitch){
								if (pPr3.getValueAsBoolean()){
									pPr3.updateValue(0,true);
								}else{
									pPr3.updateValue(1,true);
								}
							}else if (pPr3.EVEComponentType == EVEComponentTypes.EVESwitchRelease){
								pPr3.updateValue(1,true);
							}
						}
						break;
					case EmsKey.Key4:
						EVEParameter pPr4 = null;
						if (_parameters.TryGetValue(EmsKey.Key4,out pPr4)){
							if (pPr4.EVEComponentType == EVEComponentTypes.EVESwitch){
								if (pPr4.getValueAsBoolean()){
									pPr4.updateValue(0,true);
								}else{
									pPr4.updateValue(1,true);
								}
							}else if (pPr4.EVEComponentType == EVEComponentTypes.EVESwitchRelease){
								pPr4.updateValue(1,true);
							}
						}
						break;
					case EmsKey.Key5:
						EVEParameter pPr5 = null;
						if (_parameters.TryGetValue(EmsKey.Key5,out pPr5)){
							if (pPr5.EVEComponentType == EVEComponentTypes.EVESwitch){
								if (pPr5.getValueAsBoolean()){
									pPr5.updateValue(0,true);
								}else{
									pPr5.updateValue(1,true);
								}
							}else if (pPr5.EVEComponentType == EVEComponentTypes.EVESwitchRelease){
								pPr5.updateValue(1,true);
							}
						}
						break;
					case EmsKey.Key6:
						EVEParameter pPr6 = null;
						if (_parameters.TryGetValue(EmsKey.Key6,out pPr6)){
							if (pPr6.EVEComponentType == EVEComponentTypes.EVESwitch){
								if (pPr6.getValueAsBoolean()){
									pPr6.updateValue(0,true);
								}else{
									pPr6.updateValue(1,true);
								}
							}else if (pPr6.EVEComponentType == EVEComponentTypes.EVESwitchRelease){
								pPr6.updateValue(1,true);
							}
						}
						break;
					case EmsKey.Key7:
						EVEParameter pPr7 = null;
						if (_parameters.TryGetValue(EmsKey.Key7,out pPr7)){
							if (pPr7.EVEComponentType == EVEComponentTypes.EVESwitch){
								if (pPr7.getValueAsBoolean()){
									pPr7.updateValue(0,true);
								}else{
									pPr7.updateValue(1,true);
								}
							}else if (pPr7.EVEComponentType == EVEComponentTypes.EVESwitchRelease){
								pPr7.updateValue(1,true);
							}
						}
						break;
					case EmsKey.Key8:
						EVEParameter pPr8 = null;
						if (_parameters.TryGetValue(EmsKey.Key8,out pPr8)){
							if (pPr8.EVEComponentType == EVEComponentTypes.EVESwitch){
								if (pPr8.getValueAsBoolean()){
									pPr8.updateValue(0,true);
								}else{
									pPr8.updateValue(1,true);
								}
							}else if (pPr8.EVEComponentType == EVEComponentTypes.EVESwitchRelease){
								pPr8.updateValue(1,true);
							}
						}
						break;
					case EmsKey.Key9:
						EVEParameter pPr9 = null;
						if (_parameters.TryGetValue(EmsKey.Key9,out pPr9)){
							if (pPr9.EVEComponentType == EVEComponentTypes.EVESwitch){
								if (pPr9.getValueAsBoolean()){
									pPr9.updateValue(0,true);
								}else{
									pPr9.updateValue(1,true);
								}
							}else if (pPr9.EVEComponentType == EVEComponentTypes.EVESwitchRelease){
								pPr9.updateValue(1,true);
							}
						}
						break;
					case EmsKey.Key10:
						EVEParameter pPr10 = null;
						if (_parameters.TryGetValue(EmsKey.Key10,out pPr10)){
							if (pPr10.EVEComponentType == EVEComponentTypes.EVESwitch){
								if (pPr10.getValueAsBoolean()){
									pPr10.updateValue(0,true);
								}else{
									pPr10.updateValue(1,true);
								}
							}else if (pPr10.EVEComponentType == EVEComponentTypes.EVESwitchRelease){
								pPr10.updateValue(1,true);
							}
						}
						break;
					case EmsKey.Key11:
						EVEParameter pPr11 = null;
						if (_parameters.TryGetValue(EmsKey.Key11,out pPr11)){
							if (pPr11.EVEComponentType == EVEComponentTypes.EVESwitch){
								if (pPr11.getValueAsBoolean()){
									pPr11.updateValue(0,true);
								}else{
									pPr11.updateValue(1,true);
								}
							}else if (pPr11.EVEComponentType == EVEComponentTypes.EVESwitchRelease){
								pPr11.updateValue(1,true);
							}
						}
						break;
					case EmsKey.Key12:
						EVEParameter pPr12 = null;
						if (_parameters.TryGetValue(EmsKey.Key12,out pPr12)){
							if (pPr12.EVEComponentType == EVEComponentTypes.EVESwitch){
								if (pPr12.getValueAsBoolean()){
									pPr12.updateValue(0,true);
								}else{
									pPr12.updateValue(1,true);
								}
							}else if (pPr12.EVEComponentType == EVEComponentTypes.EVESwitchRelease){
								pPr12.updateValue(1,true);
							}
						}
						break;
					case EmsKey.Key13:
						EVEParameter pPr13 = null;
						if (_parameters.TryGetValue(EmsKey.Key13,out pPr13)){
							if (pPr13.EVEComponentType == EVEComponentTypes.EVESwitch){
								if (pPr13.getValueAsBoolean()){
									pPr13.updateValue(0,true);
								}else{
									pPr13.updateValue(1,true);
								}
							}else if (pPr13.EVEComponentType == EVEComponentTypes.EVESwitchRelease){
								pPr13.updateValue(1,true);
							}
						}
						break;
					case EmsKey.Key14:
						EVEParameter pPr14 = null;
						if (_parameters.TryGetValue(EmsKey.Key14,out pPr14)){
							if (pPr14.EVEComponentType == EVEComponentTypes.EVESwitch){
								if (pPr14.getValueAsBoolean()){
									pPr14.updateValue(0,true);
								}else{
									pPr14.updateValue(1,true);
								}
							}else if (pPr14.EVEComponentType == EVEComponentTypes.EVESwitchRelease){
								pPr14.updateValue(1,true);
							}
						}
						break;
					case EmsKey.Key15:
						EVEParameter pPr15 = null;
						if (_parameters.TryGetValue(EmsKey.Key15,out pPr15)){
							if (pPr15.EVEComponentType == EVEComponentTypes.EVESwitch){
								if (pPr15.getValueAsBoolean()){
									pPr15.updateValue(0,true);
								}else{
									pPr15.updateValue(1,true);
								}
							}else if (pPr15.EVEComponentType == EVEComponentTypes.EVESwitchRelease){
								pPr15.updateValue(1,true);
							}
						}
						break;
					case EmsKey.Key16:
						EVEParameter pPr16 = null;
						if (_parameters.TryGetValue(EmsKey.Key16,out pPr16)){
							if (pPr16.EVEComponentType == EVEComponentTypes.EVESwitch){
								if (pPr16.getValueAsBoolean()){
									pPr16.updateValue(0,true);
								}else{
									pPr16.updateValue(1,true);
								}
							}else if (pPr16.EVEComponentType == EVEComponentTypes.EVESwitchRelease){
								pPr16.updateValue(1,true);
							}
						}
						break;
					}
				};
				hook.Init ();
			}	
			// Reached only on the first run, because later calls return early. It is called even
			// when no key resolved to a parameter.
			OnInitComplete ();
		}
	}
}
