using System;
using System.Collections.Generic;
using Logic.Components.EVE;
using GarvoTix;
using System.Timers;
using GarvoTix.Components;

using System.Net.NetworkInformation;
using Newtonsoft.Json;

namespace TimedSwitch_Plugin
{
    /// <summary>
    /// At startup, builds one widgetFunction for each timedswitch component, from that component's
    /// customData JSON.
    /// </summary>
    public class TimedSwitch_Base : EVESuperBase
    {

        /// <summary>
        /// Static, so it is shared by all instances and replaced whenever any instance runs
        /// startAfterComponentsReady. Keyed by the main component's parameterID as a string.
        /// </summary>
        public static Dictionary<string, object> objectsDictionary;

        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            this.name = "TimedSwitch_Base";
            this.company = "JALROVEX";
            this.originalUID = "TimedSwitch_Base";
        }
        public override int start()
        {
            return 0;
        }
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            // When all components are created in the plugin this message is sent
            // with EVEdebug() you can write on the log file that will be
            //saved in the default Logic Engine dir under Logs directory
            //can write in debug mode only. Otherwise you must use Console.WriteLine()
            //which print in the ijnterface console textarea
            try
            {
                this.EVEdebug("TimedSwitch plugin Started", this);

                startAfterComponentsReady();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private bool isMyComponent(Component c)
        {
            return true;
        }
        bool alreadyStarted = false;

        /// <summary>
        /// Runs once per instance, so the Change handlers are attached only once.
        /// </summary>
        public override void startAfterComponentsReady()
        {
            if (alreadyStarted)
            {
                return;
            }
            alreadyStarted = true;


            ///////////////////////// List of the created object widget in TimedSwitch Widgete Plugin
            objectsDictionary = new Dictionary<string, object>();

            // Make a list with all components from a plugin with given name.
            List<Component> l = PlugIn.globalComponentList.findComponentsForSpecificPlugin("timedswitch");

            // for each one make the appropriate checks and create a dictionary object 
            // with its id as key and widget plugin component as value holder.
            foreach (Component item in l)
            {
                string customData = item.customData;

                try{

                 
                  // customData must be a JSON object with "minutes", "component" and
                  // "timecomponent" as strings. A parse or cast failure, a main component that is
                  // not an EVEInfo, or a parameterID already in the dictionary goes to the catch
                  // below.
                  dynamic customDataObject = JsonConvert.DeserializeObject<object>(customData);
                
                  // check that the custom data was parsed
                  if (customDataObject != null)
                  {
                      // make a copy of the widget object.
                      TimedSwitch.widgetFunction widget = new TimedSwitch.widgetFunction();
                      // assign the common object in which all objects access
                      widget.baseObject = this;
                      // assign the widget main component.
                      widget.mainComponent = (Logic.Components.EVE.EVEInfo)item;

                      // add that dictionary item with the string key of the id of the widget main component card
                      objectsDictionary.Add(widget.mainComponent.parameterID.ToString(), widget);

                      // The widget is already in the dictionary at this point, so a failure from
                      // here on leaves it there unconfigured.
                      widget.timefield = (string)customDataObject["minutes"];
                      // searching the componentToControl checking the EVEParameter
                      base.searchByParameterId((string)customDataObject["component"], ref widget.componentToControl);

                      // searching the timecomponent checking the EVEParameter
                      base.searchByParameterId((string)customDataObject["timecomponent"], ref widget.timecomponent);
                      // configure the widget object with the subcomponents
                      widget.configure();
                    }
                    
                }
                catch (Exception e){
                    
                    // Only the failing item is skipped; the remaining components are still
                    // processed.
                    base.EVEdebug(@"Error checking input parameters", null);
                    base.EVEdebug (e.StackTrace, null);
                    continue;
                }

            }
            // Called even when some items failed.
            OnInitComplete();
        }

        public TimedSwitch_Base()
        {
        }
    }

}
