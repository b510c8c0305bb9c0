/*
 * Makes a switch group trigger lighting-area recalculation: flipping a group's switch makes each
 * area assigned to that group recalculate. configure takes the area controller plugin's widget
 * list. Once that plugin has finished initialising, it gives each non-null switch in timergruppo a
 * change handler. The handler turns the changed switch's position in timergruppo into a 1-based
 * group number and compares it with every area's gruppo value.
 */
using GarvoTix;
using Logic;
using Logic.Components;
using System;
using System.Collections.Generic;

namespace groupZenbeto
{
    public class widgetFunction
    {
        public Logic.Components.EVE.EVEInfo mainComponent;


        public string linkedComponents = "";
        
        public List<Logic.Components.EVE.EVESwitch> timergruppo = new List<Logic.Components.EVE.EVESwitch>();
        public List<Logic.Components.EVE.EVEByte> combogruppo = new List<Logic.Components.EVE.EVEByte>();
        
        private List<Logic.Components.EVE.EVEParameter> destinations = new List<Logic.Components.EVE.EVEParameter>();

        public Logic.Components.EVE.EVEParameter source;
        public groupZenbeto_Plugin.groupZenbeto_Base baseObject;
        private List<AreaLightController.widgetFunction> aree;
        public void configure()
        {


            // The area plugin is looked up by its original UID, and aree keeps its widgets list
            // itself, so the handler scans whatever areas that list holds at the moment a switch
            // changes.
            AreaLightController_Plugin.AreaLightController_Base areaBase = (AreaLightController_Plugin.AreaLightController_Base)GarvoTix.PlugIn.globalComponentList.searchOriginalUID("AreaLightController_Base");
            aree=areaBase.widgets;
            // Handlers wait for the area plugin's InitComplete (or attach at once if it already
            // completed), so recalc never runs on areas that are still initialising.
            if (areaBase.initCompleted) areaBase_InitComplete(areaBase, EventArgs.Empty);
            else areaBase.InitComplete += new Logic.Components.EVE.EVESuperBase.ChangedEventHandler(areaBase_InitComplete);

        }
        
        private void areaBase_InitComplete(object sender, EventArgs e)
        {
            foreach (Logic.Components.EVE.EVESwitch sw in this.timergruppo)
                if (sw != null) sw.Change += new GarvoTix.Component.ChangingHandler(timergruppo_Change);
        }
        private void timergruppo_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            try
            {
                int indice = 0;

                // Counts entries until one has the sender's uid; null entries are counted too, so
                // list positions stay aligned with group numbers.
                foreach (Logic.Components.EVE.EVESwitch jg in this.timergruppo)
                    if (jg != null && jg.uid == ((Logic.Components.EVE.EVESwitch)sender).uid) break;
                    else indice += 1;

                // Converts to a 1-based group number: a switch at index 2 gives group 3. If no
                // entry matches, the number ends at the list count plus one.
                indice += 1;
                
               

                Console.WriteLine("Gruppo cambiato: " + indice + " Valore: " + ((Logic.Components.EVE.EVESwitch)sender).getValueAsString());

                // Only areas with a non-null gruppo whose integer value equals the group number
                // are recalculated; any exception is printed rather than rethrown.
                foreach(AreaLightController.widgetFunction s in aree)
                {
                    if (s.gruppo != null)
                    {
                        int gr = s.gruppo.getValueAsInt();
                        if (gr == indice)
                        {
                            s.recalc();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("timergruppo_Change problem " + ex.Message);
                Console.WriteLine("timergruppo_Change problem " + ex.StackTrace);
            }
        }

    }
}
