/*
 * Base component of the load plugin that builds widget objects once the host reports its
 * components ready. startAfterComponentsReady finds the components registered for the "load"
 * plugin and parses each one's customData as JSON. For each non-null result it creates a widget
 * tied to this base and that component, looks up its onoff and auto parameters by id, calls
 * configure and keeps it in widgets. alreadyStarted limits the scan to one run, and OnInitComplete
 * follows it.
 */
using System;
using System.Collections.Generic;
using Logic.Components.EVE;


using GarvoTix;
using Microsoft.Win32;

namespace Load_Plugin
{
    public class load_Base : EVESuperBase
    {
        public  List<load.widgetFunction> widgets =new List <load.widgetFunction>();

        /// <summary>
        /// Set on the first run of startAfterComponentsReady so later calls return early.
        /// </summary>
        bool alreadyStarted = false;
        public override  void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "load_Base";
            company = "JALROVEX";
            originalUID = "load_Base";
        }
        /// <summary>
        /// No work here; widget creation is deferred to EVEcomponentsReady.
        /// </summary>
        public override  int start()
        {
           
            return 0;
        
        }
        /// <summary>
        /// Any exception from startup is printed to the console and not passed on to the caller.
        /// </summary>
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try
            {
                EVEdebug("load plugin Started", this);
                startAfterComponentsReady();
            }
            catch (Exception ce)
            {
                Console.WriteLine(ce.Message);
            }


        }
        bool isMyComponent(Component c)
        {
            return true;
        }

        public override  void startAfterComponentsReady()
        {
            if (alreadyStarted)
                return;
            alreadyStarted = true;
            // Matches the name "load" that Load_Plugin sets in Setup.
            List<Component> load_widgets = PlugIn.globalComponentList.findComponentsForSpecificPlugin("load");
            foreach (Component gw in load_widgets)
            {
                string customData = gw.customData;

                try
                {
                    dynamic sm = Newtonsoft.Json.JsonConvert.DeserializeObject(customData);

                    if (sm != null)
                    {
                        load.widgetFunction n = new load.widgetFunction();
                        n.baseObject = this;
                        n.mainComponent = (EVEInfo)gw;
                        n.onoff = searchByParameterId((string)sm["onoff"]);
                        n.auto = searchByParameterId((string)sm["auto"]);
                        n.configure();
                        widgets.Add(n);
                    }
                }
                catch
                {
                    EVEdebug("Error checking input parameters", null);
                }
            }
            // Runs even when some components failed to produce a widget.
            OnInitComplete();
        }



       
      

    }
}
