/*
 * Builds climate-control widgets once the component framework reports that it is ready. It fetches
 * the components registered for the "clima" plugin, parses each one's JSON custom data, and fills
 * widget slots by looking up the components named there by parameter ID. Each widget is put in a
 * static dictionary keyed by its main component's parameter ID and, after configure runs, in an
 * instance list. A flag keeps the setup from running twice, and OnInitComplete is called once the
 * loop ends.
 */
using EVE;
using EVE.Components;
using GarvoTix;
using Logic;
using Logic.Components.EVE;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;

namespace Clima_Plugin
{
    public class Clima_Base : EVESuperBase
    {
	
		/// <summary>
		/// Holds only the widgets whose setup reached configure without throwing.
		/// </summary>
		private List<Clima.widgetFunction> widgets = new List<Clima.widgetFunction>();

	public override void setComponentInitVar()
        {
            base.setComponentInitVar();

            name = "Clima_Base";  //Friendly name
            company = "JALROVEX";
            originalUID = "Clima_Base";
        }

        /// <summary>
        /// Returns 0 without doing any work; widget setup waits until the other components are
        /// ready.
        /// </summary>
        public override int start()
        {
            return (0);
        }

        /// <summary>
        /// Any exception is printed to the console and stops here, so it does not reach the caller.
        /// </summary>
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try
            {
                EVEdebug("Clima plugin Started", this); // Write in debug depending of user levels. 
			startAfterComponentsReady();
			}
			catch (Exception x)
			{
				Console.WriteLine(x.Message);
			}
        }

		   private bool isMyComponent(GarvoTix.Component c)
        {
            return (true);
        }


		/// <summary>
		/// Set before the work starts, so a later call returns at once even if the first run threw
		/// partway through.
		/// </summary>
		private bool alreadyStarted = false;
		/// <summary>
		/// Static, so every instance shares it; it is replaced with a new empty dictionary on each
		/// first run.
		/// </summary>
		public static Dictionary<string,Clima.widgetFunction> widgetDictionary;

        public override void startAfterComponentsReady()
        {
            if (alreadyStarted == true)
                return;
            alreadyStarted = true;

			widgetDictionary = new Dictionary<string, Clima.widgetFunction>();
			List<GarvoTix.Component> list = GarvoTix.PlugIn.globalComponentList.findComponentsForSpecificPlugin("clima");
		
			foreach (GarvoTix.Component myC in list)
				{
					Console.WriteLine("Clima ID:"+myC.uid);
					var data = myC.customData;

					try
					{
						// A null result skips this component without an error.
						dynamic item = JsonConvert.DeserializeObject(data);

						if (item != null)
						{
								Clima.widgetFunction newWidget = new Clima.widgetFunction();
								newWidget.baseObject = this;
								newWidget.mainComponent = (EVEInfo)myC;
								// Adding before the slots are filled means a later failure leaves
								// the widget in the dictionary but not in widgets. A duplicate
								// parameter ID makes Add throw, which skips this component.
								widgetDictionary.Add(((EVEBase)newWidget.mainComponent).parameterID.ToString(), newWidget);
								// Each key holds the parameter ID of a related component, or
								// "None" to leave that slot unset.
								string temperature = item["temperature"];
								string thermostat = item["thermostat"];
								string mode = item["mode"];
								string fanspeed = item["fanspeed"];
								string season = item["season"];
								string timedthermostat = item["timedthermostat"];
								string workingstatus = item["workingstatus"];
								string workingspeed = item["workingspeed"];
								string onoff = item["onoff"];
								string on = item["on"];
								string off = item["off"];
								string vvanepos = item["vvanepos"];
								string hvanepos = item["hvanepos"];
								

								Console.WriteLine("Clima --------------------------: " + data);
								// If the found component is not the expected type, the cast throws
								// and the catch skips configure for this widget.
								if (onoff != "None") newWidget.onoff = (EVESwitch)searchByParameterId(onoff);
								if (temperature != "None") newWidget.temperature = (EVEInfo)searchByParameterId(temperature);
								if (thermostat != "None") newWidget.thermostat = (EVEThermo)searchByParameterId(thermostat);
								if (mode != "None") newWidget.mode = (EVEByte)searchByParameterId(mode);
								if (fanspeed != "None") newWidget.fanspeed = (EVEByte)searchByParameterId(fanspeed);
								if (season != "None") newWidget.season = (EVEByte)searchByParameterId(season);
								if (timedthermostat != "None") newWidget.timedthermostat = (EVEThermoChronoWeek)searchByParameterId(timedthermostat);
								if (workingstatus != "None") newWidget.workingstatus = (EVESwitch)searchByParameterId(workingstatus);
								if (workingspeed != "None") newWidget.workingspeed = (EVEInfo)searchByParameterId(workingspeed);
								if (on != "None") newWidget.on = (EVEVRScene)searchByParameterId(on);
								if (off != "None") newWidget.off = (EVEVRScene)searchByParameterId(off);
								if (vvanepos != "None") newWidget.vvanepos = (EVEByte)searchByParameterId(vvanepos);
								if (hvanepos != "None") newWidget.hvanepos = (EVEByte)searchByParameterId(hvanepos);
								newWidget.configure();
							widgets.Add(newWidget);
						}
					}
					catch (Exception)
					{
						// The log carries no detail, and the loop moves on to the next component.
						EVEdebug("Error checking input parameters", null);
					}
                }
			// Runs after every component has been handled, whether or not any of them failed.
			OnInitComplete();
        }

	
    }
}
