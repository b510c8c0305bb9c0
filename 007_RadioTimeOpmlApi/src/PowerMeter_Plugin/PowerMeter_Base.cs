/*
 * Builds one PowerMeter.widgetFunction for each component that the global component list assigns
 * to the PowerMeter plugin, reading its wiring from that component's JSON customData. Each enabled
 * entry has its parameter IDs resolved to EVEParameter objects and gets the shared channel
 * component. It is then configured and kept in widgets. The wiring runs from EVEcomponentsReady,
 * after every component list has loaded, because it needs parameters owned by other components.
 */
using GarvoTix;
using GarvoTix.Components;
using Logic.Components.EVE;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PowerMeter_Plugin
{
    public class PowerMeter_Base : Logic.Components.EVE.EVESuperBase
    {
        public int parameterID = -1;
        public bool firstRequest = true;
        private bool alreadyStarted = false;

        private class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;
        }
        private PluginConfig pluginConfig;

        private static readonly System.Globalization.NumberFormatInfo DecimalSeparatorFormat = new System.Globalization.NumberFormatInfo
        {
            NumberDecimalSeparator = ".", NumberGroupSeparator = ","
        };

        /// <summary>
        /// Holds only widgets whose entry was enabled and wired without error, in the order the
        /// component list returned them.
        /// </summary>
        public List<PowerMeter.widgetFunction> widgets = new List<PowerMeter.widgetFunction>();

        /// <summary>
        /// Sets the fixed name and originalUID that identify this base component, before any
        /// component list is loaded.
        /// </summary>
        public override void setComponentInitVar() //Eseguita prima del main del componente appare come se fosse un main a se stante
        {
            //Eseguita prima di tutte le componentList sono stati caricati (più precocementente possibile)
            base.setComponentInitVar();
            name = "PowerMeter_Base";
            this.company = "JALROVEX";
            this.originalUID = "PowerMeter_Base";
            
        }


        /// <summary>
        /// Does nothing; all wiring waits for startAfterComponentsReady.
        /// </summary>
        public override int start()
        {
            return 0;//ritorno dovuto non rilevanti
        }


        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            //Eseguita dopo che tutte le componentList sono stati caricati
            try
            {
                this.EVEdebug("PowerMeter plugin Started", this);
                this.startAfterComponentsReady();

                if (pluginConfig != null)
                    this.EVEdebug("Configuration loaded", this);
                else
                    this.EVEdebug("Configuration not found", this);

            }
            catch (Exception exc)
            {
                // A failure here is only written to the console and is not rethrown.
                Console.WriteLine(exc.Message);
            }
        }

        public override void startAfterComponentsReady()
        {
            if (alreadyStarted)
                return;

            // The flag is set before the loop, so any later call returns at once even if some
            // entries failed.
            alreadyStarted = true;
            //Qui assegniamo le funzioni ai componenti => per farlo dobbiamo ricercare i componenti
            List<GarvoTix.Component> ll = PlugIn.globalComponentList.findComponentsForSpecificPlugin("PowerMeter");
            
            foreach (var l in ll)
            {
                string s;
                
                s = l.customData; 

                // The try covers one entry at a time: invalid or absent JSON, a non-numeric ID or
                // a failed cast logs the error and moves on to the next component.
                try
                {

                    dynamic jsonObj = JsonConvert.DeserializeObject(s);
                    
                    // Entries with no enableComponent key are skipped without a widget or a log
                    // line.
                    if (jsonObj["enableComponent"]!=null)
                    {
                        PowerMeter.widgetFunction f = new PowerMeter.widgetFunction();
                        f.mainComponent = (Logic.Components.EVE.EVEInfo)l;
                        f.baseObject = this;

                        string componentEnable = (string)jsonObj["enableComponent"];

                        // Only the exact text "false" disables the entry; any other value, such as
                        // "true" or "no", goes on to wiring.
                        if (componentEnable == "false")
                        {
                            continue;
                        }

                        string instantPower = (string)jsonObj["activepower"];

                        f.powermaxthreshold = (string)jsonObj["powermaxthreshold"];

                        string customMaxThreshold = (string)jsonObj["customizablemaxthreshold"];

                        string thresholdOvertaken = (string)jsonObj["thresholdovertaken"];

                        string energy = (string)jsonObj["activeenergy"];

                        //Cerco il parametro ID
                        if (instantPower != "None") f.instantpower = searchByParameterId(Convert.ToInt32(instantPower));
                        // "None" leaves the field null, and configure then skips that parameter. A
                        // missing key gives null, which is not "None", so Convert.ToInt32(null)
                        // yields 0 and parameter ID 0 is searched.
                        if (customMaxThreshold != "None") f.customizablemaxthreshold = searchByParameterId(Convert.ToInt32(customMaxThreshold));
                        if (thresholdOvertaken != "None") f.thresholdovertaken = searchByParameterId(Convert.ToInt32(thresholdOvertaken));
                        if (energy != "None") f.energy = searchByParameterId(Convert.ToInt32(energy));

                        // Every widget gets the same channel, looked up by a fixed UID; if it is
                        // absent the field stays null and energy values are not sent.
                        GarvoTix.Component logicDataProtocolChannel = PlugIn.globalComponentList.searchUID("EVEInfo999998");
                        f.logicDataProtocolChannel = (EVEInfo)logicDataProtocolChannel;
                        
                        // configure must follow all the assignments above: it subscribes to
                        // parameter changes and immediately runs the month handler, which can read
                        // energy and send a value.
                        f.configure();
                        widgets.Add(f);
                    }

                }
                catch (Exception exc)
                {
                    EVEdebug("Error checking input parameters " + exc.Message,null);
                    EVEdebug(exc.StackTrace,null);
                }

                
            }
            // Called once after the loop, whether or not individual entries failed.
            OnInitComplete();


        }






    }

}
