/*
 * Loads a JSON status configuration for the plugin from a plugins/SMSSend/config folder under the
 * executable folder, keeps it in step with the SMSSendOnOff switch component, and builds one
 * widgetFunction per component assigned to "sms". start loads the configuration, passing
 * defaultConfig to loadPluginConfig; later EVEcomponentsReady runs startAfterComponentsReady,
 * which does its work once. Status changes flow both ways: toggling the switch rewrites
 * pluginStatus and sends the serialized configuration through updateInfo, which sets the switch to
 * match and saves the JSON.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO ;
using System.Net; //WebClient
using System.Reflection;
using System.Web;
using GarvoTix;
using System.Globalization;
using Logic.Components.EVE;
using Newtonsoft.Json;
using Mono.Data.Sqlite;
using PushSharp.Apple;
using PushSharp.Google;
using PushSharp.Windows;
using SMSSend;
namespace SMSSend_Plugin
{
	public class SMSSend_Base : EVESuperBase
	{
		
		
		
		
		public int parameterID = -1;
		public bool firstRequest = true;
		
		//DEFAULT
		private string defaultConfig = @"{""configFileVersion"":""1.0"",""error"":0,""description"":""SMSSend_Plugin"",""pluginStatus"":""disabled""}";
		/// <summary>
		/// Fixed "." decimal and "," group separators, so number text does not depend on the
		/// current culture.
		/// </summary>
		private static readonly NumberFormatInfo DecimalSeparatorFormat = new NumberFormatInfo
		{
			NumberDecimalSeparator = ".",
			NumberGroupSeparator = ","
		};
		
		/// <summary>
		/// Field names match the JSON keys, so deserialization fills them by name and leaves absent
		/// keys null.
		/// </summary>
		private class PluginConfig
		{
			public string configFileVersion = null;
			public string error = null;
			public string description = null;
			public string pluginStatus = null;
		}
		
		private PluginConfig pluginConfig;
		private List<widgetFunction> widgets=new List<widgetFunction>{};

		
		public override void setComponentInitVar()
		{
			base.setComponentInitVar();
			name = "SMSSend_Base";
			company = "JALROVEX";
			originalUID = "SMSSend_Base";
		}

		/// <summary>
		/// Guards startAfterComponentsReady so the widgets are built only once.
		/// </summary>
		private bool alreadyStarted=false;
		public override int start()
		{
			basePath = GarvoTix.PlugIn.exeFolder();
			configFileFolder=Path.Combine(basePath, "plugins", "SMSSend", "config");
		
			//Create plugin config
			pluginConfig=JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));
			
			// Makes sure the folder exists so later savePluginConfig calls have somewhere to
			// write.
			if(!Directory.Exists(configFileFolder))
			{
		        Directory.CreateDirectory(configFileFolder);
			}
		
			return 0;
		}
		public override void EVEcomponentsReady(object s=null, EventArgs e=null)
		{
			try
			{
				EVEdebug("SMSSend plugin Started", this);
				startAfterComponentsReady();
				if(pluginConfig!=null)
					EVEdebug("Configuration loaded", this);
				else
					EVEdebug("Configuration not found", this);
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			
		}

		public override void updateComponentFromLogic(Component c)
		{
			// Only the switch component is handled. A value other than "true" or "false" leaves
			// the status unchanged but still re-saves the configuration.
			if(c.uid=="SMSSendOnOff")
			{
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
		
		
		public override string updateInfo(string json)
		{
			
			// Turns escaped quotes back into plain ones, so {\"pluginStatus\":\"enabled\"} becomes
			// {"pluginStatus":"enabled"} before parsing.
			json=json.Replace(@"\""", "\"");
			pluginConfig=JsonConvert.DeserializeObject<PluginConfig>(json);
			
			// Any status other than "disabled", null included, is treated as enabled. The switch
			// is written only when its value differs.
			if(pluginConfig.pluginStatus=="disabled")
			{
				Component c=PlugIn.globalComponentList.searchUID("SMSSendOnOff");
				if(c.value.ToString().ToLower()=="true")
				{
					c.updateValue("false");
				}
			}
			else
			{
				Component c=PlugIn.globalComponentList.searchUID("SMSSendOnOff");
				if(c.value.ToString().ToLower()=="false")
				{
					c.updateValue("true");
				}
				
			}
			
			// Saves the received JSON text rather than the reserialized object, so keys
			// PluginConfig lacks are kept in the file.
			PlugIn.savePluginConfig(configFileFolder, json);
			EVEdebug("New configuration saved", this);

			return "";//Observer pattern: no direct responses
			
		}
		
		public override string getInfo()
		{
			// Reads the file on every call instead of returning the in-memory configuration.
			return PlugIn.loadPluginConfig(configFileFolder, defaultConfig);
		}
		
		
		private bool isMyComponent(Component c)
		{
			return true;
		}

		public override void startAfterComponentsReady()
		{
			
			if(alreadyStarted)
			{
				return;
			}
			alreadyStarted=true;
			
			
			List<Component> lc=PlugIn.globalComponentList.findComponentsForSpecificPlugin("sms");
			foreach (Component c in lc)
			{
				string json=c.customData;
				// A parse or cast failure skips only this component. Keys missing from customData
				// become null fields on the widget.
				try
				{
					dynamic obj = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(json);
					 if (obj != null)
					{
						widgetFunction w=new widgetFunction
						{
							baseObject = this,
							mainComponent = (EVEParameter)c,
							component = (string)obj["component"],
							edge = (string)obj["edge"],
							subject = (string)obj["subject"],
							info1 = (string)obj["info1"],
							info2 = (string)obj["info2"],
							info3 = (string)obj["info3"],
							info4 = (string)obj["info4"],
							samevalue = (string)obj["samevalue"],
							eventdelay = (string)obj["eventdelay"],
							content = (string)obj["content"],
							componentEnabled = (string)obj["componentEnabled"],
							destinatari = (string)obj["sendTo"]
						};
						w.configure();
						widgets.Add(w);
					}
				}
				catch(Exception)
				{
					EVEdebug("Error checking input parameters");
				}
				
			}

			// Runs after every component has been tried, even when some were skipped.
			OnInitComplete();
			
		}
		
	}
}
