/*
 * Builds one widgetFunction for each component assigned to the Irrigation plugin once all
 * components exist, reading its setup from the component's customData JSON. Each widget gets this
 * object for parameter lookups, its info component, the actuator list, and the switches found from
 * the ids stored under the JSON keys. Each widget is configured before it is kept in widgets.
 */
using Logic.Components.EVE;
using GarvoTix;
using System;
using System.Collections.Generic;
using System.Timers;
using Newtonsoft.Json;


namespace Irrigation_Plugin
{
    public partial class Irrigation_Base : EVESuperBase
    {
        public SQLite.SQLiteAsyncConnection db;

        public List<Irrigation.widgetFunction> widgets = new List<Irrigation.widgetFunction>();

        private bool isMyComponent(Component c)
        {
            return true;
        }

        public override void startAfterComponentsReady()
        {
            List<Component> cList = PlugIn.globalComponentList.findComponentsForSpecificPlugin("Irrigation");
            foreach (Component c in cList)
            {
                String json = c.customData;

                // A failure for one component is logged and skipped, so the other components are
                // still set up and OnInitComplete is still reached.
                try
                {
                    dynamic arrayOfObjects = JsonConvert.DeserializeObject(json);
                    if (arrayOfObjects != null)
                    {
                        var newWidgetFunction = new Irrigation.widgetFunction();

                        newWidgetFunction.baseObject = this;
                        newWidgetFunction.mainComponent = (EVEInfo)c;

                        newWidgetFunction.actuators = (string)arrayOfObjects["linkedcomponents"];

                        newWidgetFunction.startIrrigation = (EVESwitch)searchByParameterId((string)arrayOfObjects[("startIrrigation")]);
                        newWidgetFunction.rainSensor = (EVESwitch)searchByParameterId((string)arrayOfObjects[("rainsensor")]);
                        newWidgetFunction.dischargevalve = (EVESwitch)searchByParameterId((string)arrayOfObjects[("dischargevalue")]);
                        // Kept as text; configure converts it to seconds.
                        newWidgetFunction.dischargeTimeString = (string)arrayOfObjects[("dischargeTime")];
                        newWidgetFunction.cycleCounter = (EVETuner)searchByParameterId((string)arrayOfObjects[("cyclecounter")]);

                        // configure runs last because it subscribes to the switches just assigned
                        // and reads the actuator and discharge-time strings.
                        newWidgetFunction.configure();

                        widgets.Add(newWidgetFunction);
                    }

                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    EVEdebug(e.Message, this);
                    EVEdebug(e.StackTrace, this);
                }


            }




            OnInitComplete();
            
            return;
        }

    }
}
