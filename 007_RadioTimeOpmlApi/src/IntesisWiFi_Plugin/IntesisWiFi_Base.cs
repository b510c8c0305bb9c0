/*
 * Builds one configured widget for each component assigned to the "intesiswifi" plugin, once the
 * Clima base has finished initializing. Control runs from EVEcomponentsReady to
 * startAfterComponentsReady, then to startAfterAllReady either directly or through Clima's
 * InitComplete event. startAfterAllReady reads each component's JSON custom data, links its
 * feedback parameters and Clima widget, configures it, stores it, and then raises OnInitComplete.
 */
using System;
using System.Collections.Generic;
using Logic.Components.EVE;
using GarvoTix;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace IntesisWiFi_Plugin{
	public	class	IntesisWiFi_Base	:	EVESuperBase 
	{
		/// <summary>
		/// Holds each widget whose configuration succeeded; a component that threw while being set
		/// up is left out.
		/// </summary>
		List<IntesisWiFi.widgetFunction> widgets = new List<IntesisWiFi.widgetFunction>();
		Boolean alreadyStarted = false;

		public override void setComponentInitVar () {
			base.setComponentInitVar();
			this.name = "IntesisWiFi_Base";
			this.company = "JALROVEX";
			this.originalUID = "IntesisWiFi_Base";
		}
	
		override public int start() {
			return 0;
		}

		public override void EVEcomponentsReady(object s = null, EventArgs e = null) {
			try{
				EVEdebug("IntesisWiFi plugin Started", this);
				startAfterComponentsReady();
			}catch (Exception err) {
				Console.WriteLine (err.Message);
			}
		}

		private bool isMyComponent(GarvoTix.Component c) {
			return true;
		}
		
		//dependencies checked are already executed
		public override void startAfterComponentsReady(){

		    // Guards against a second call, so the InitComplete handler is attached at most once.
		    // If no Clima_Base is found, widget setup never starts.
		    if (alreadyStarted == true)
		        return;

		    alreadyStarted = true;

		    Clima_Plugin.Clima_Base	auxiliarBase = (Clima_Plugin.Clima_Base)PlugIn.globalComponentList.searchOriginalUID("Clima_Base");
		    if (auxiliarBase != null) {
		        if(auxiliarBase.initCompleted == true) {
		            Console.WriteLine("Clima completed, start wifi intesis");
		            startAfterAllReady();
		        }else {
                    Console.WriteLine("Clima not completed, start wifi intesis when ready");
		            auxiliarBase.InitComplete += new ChangedEventHandler(C_InitComplete);
                }
		    }
		}

		private void C_InitComplete(object sender , EventArgs e){
		    startAfterAllReady();
		}

		public void startAfterAllReady() {

			List<GarvoTix.Component> wifiintesiscomponents = PlugIn.globalComponentList.findComponentsForSpecificPlugin("intesiswifi");
			foreach (GarvoTix.Component c in wifiintesiscomponents){
				String customdata = c.customData;
				
				try{
					// A JSON "null" gives null and skips the component; malformed JSON throws and
					// is caught below.
					dynamic d = Newtonsoft.Json.JsonConvert.DeserializeObject(customdata);
					if(d != null) {
						IntesisWiFi.widgetFunction ww = new IntesisWiFi.widgetFunction();
						ww.baseObject = this;
						ww.mainComponent = (EVEInfo)c;
						ww.ip = (string)d["ip"];
						ww.devicemac = (string)d["devicemac"];
						ww.port = (string)d["port"];
						ww.password = (string)d["password"];
						ww.model = (EVEInfo)searchByParameterId((string)d["model"]);
						ww.mac = (EVEInfo)searchByParameterId((string)d["mac"]);
						ww.ipfeedback = (EVEInfo)searchByParameterId((string)d["ipfeedback"]);
						ww.protocol = (EVEInfo)searchByParameterId((string)d["protocol"]);
						ww.version = (EVEInfo)searchByParameterId((string)d["version"]);
						ww.rssi = (EVEInfo)searchByParameterId((string)d["rssi"]);
						ww.error = (EVEInfo)searchByParameterId((string)d["error"]);
						ww.connected = (EVESwitch)searchByParameterId((string)d["connected"]);
						// The indexer throws if the "clima" key is missing from Clima's
						// dictionary, and the catch below then drops this component.
						ww.clima = Clima_Plugin.Clima_Base.widgetDictionary[ (string)d["clima"] ];
						ww.configure();
						widgets.Add(ww);
					}
				}catch(Exception){
					 EVEdebug("Error checking input parameters", null);
				}
			}
			// Raised once after the loop, even if every component failed.
			OnInitComplete();
		}
				
	}
	
}
