/*
 * Keeps measured power under a threshold by switching loads off and back on, one step per delay.
 * configure subscribes meterChange to the instant power of the meter whose parameter matches
 * consumptionmeter and to the optional custom threshold. It also sets both timer intervals from
 * seconds and builds the ordered load list from the JSON in loadsString. meterChange compares
 * power with the threshold, records the result in sopraSoglia and arms the off or on delay timer
 * while stopping the other. When a timer fires, DelayTime_Elapsed switches one non-manual load and
 * re-arms that timer, so shedding or restoring continues step by step; the public fields must be
 * set before configure runs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Logic.Components.EVE;
using GarvoTix;
using Logic.Components;
using Newtonsoft.Json;
using System.Timers;


namespace LoadControl
{
    public class widgetFunction
    {
        public string loadsString = "";
        /// <summary>
        /// List order drives the algorithm: shedding scans from the front and restoring from the
        /// back. Order follows the JSON array, and a repeated id adds the same load twice.
        /// </summary>
        private List<load.widgetFunction> loads = new List<load.widgetFunction>();

        private System.Timers.Timer delayOffTime = new System.Timers.Timer();
        private System.Timers.Timer delayOnTime = new System.Timers.Timer();
        private int shutOffDelayValue = 0;
        private int onDelayValue = 0;
        /// <summary>
        /// Stays null until configure finds a matching meter; meterChange does nothing while it is
        /// null.
        /// </summary>
        private EVEParameter instantPower = null;
        private double previousValue = 0;
        /// <summary>
        /// Result of the last threshold comparison, read by DelayTime_Elapsed to choose whether to
        /// shed or restore.
        /// </summary>
        private bool sopraSoglia = false;

        public void configure()
        {
            if(consumptionmeter != null)
            {
                PowerMeter_Plugin.PowerMeter_Base powMeterBase = (PowerMeter_Plugin.PowerMeter_Base)GarvoTix.PlugIn.globalComponentList.searchOriginalUID("PowerMeter_Base");
                foreach (PowerMeter.widgetFunction pMeter in powMeterBase.widgets)
                {
                    if(pMeter.mainComponent.parameterID == consumptionmeter.parameterID)
                    {
                        // Only the first meter with a matching parameterID is subscribed, because
                        // of the break below.
                        pMeter.instantpower.Change += meterChange;
                        instantPower = pMeter.instantpower;
                        break;
                    } 
                }
            }
            if (customizablemaxthreshold != null)
            {
                customizablemaxthreshold.Change += meterChange;
            }

            // A failed parse leaves 0, so the interval keeps the Timer default of 100 ms; for
            // example, "5" gives 5000 ms.
            int.TryParse(shutoffdelay, out shutOffDelayValue);
            if (shutOffDelayValue > 0)
                delayOffTime.Interval = shutOffDelayValue * 1000;
            // Both timers share one handler, so the direction comes from sopraSoglia, not from
            // which timer fired.
            delayOffTime.Elapsed += DelayTime_Elapsed;

            int.TryParse(powerondelay, out onDelayValue);
            if (onDelayValue > 0)
                delayOnTime.Interval = onDelayValue * 1000;
            delayOnTime.Elapsed += DelayTime_Elapsed;

            //Loads IDs
            if (loadsString != "")
            {
                
                Load_Plugin.load_Base lBase = (Load_Plugin.load_Base)GarvoTix.PlugIn.globalComponentList.searchOriginalUID("Load_Base");
                if(lBase != null)
                {
                    // Expects a JSON array of objects with a numeric "UId" string, e.g.
                    // [{"UId":"12"}]; a non-numeric id finds no parameter and is reported below.
                    dynamic lids = JsonConvert.DeserializeObject(loadsString);
                    if (lids != null)
                    {
                        foreach (var lid in lids)
                        {
                           
                            string id = (string)lid["UId"];

                            EVEParameter par = null;
                            // searchByParameterId fills par by reference; when no parameter is
                            // found, the entry is reported in red on the console and skipped.
                            baseObject.searchByParameterId(id, ref par);
                            if (par != null)
                            {
                                foreach (load.widgetFunction load in lBase.widgets)
                                {
                                    if (par.parameterID == load.mainComponent.parameterID)
                                    {
                                        loads.Add(load);
                                    }
                                }
                            }
                            else
                            {
                
                                Console.ForegroundColor = ConsoleColor.Red;
                                Console.WriteLine("Un parametro del linker non è stato trovato: " + mainComponent.parameterID);
                                Console.ResetColor();

                            }
                        }
                      
                    }
                }
            }


        }

        private void DelayTime_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Both timers are stopped first, so each tick switches at most one load. Only the
            // timer for the action taken is restarted; if no load qualifies, neither runs again
            // until meterChange arms one.
            delayOffTime.Stop();
            delayOnTime.Stop();
            if (sopraSoglia)
            {
                // Example: with loads A, B and C all on and A manual, this tick turns off B only,
                // and the next tick after the delay may turn off C.
                for (int i = 0; i <= loads.Count - 1; i++)
                {
                    var load = loads[i];
                    if (load.isOn())
                    {
                        //Turn off first load
                        if (!load.isManual())
                        {
                            load.turnOff();
                           baseObject.EVEdebug("Power consumption too high , turning OFF [" + ((EVEParameter)load.onoff).parameterID + "]" + load.onoff.parameterName);

                            delayOffTime.Start();
                            break;
                        }
                    }
                }
            }
            else
            {
                // Scanning from the back reverses the shedding order. With A and B shed and C
                // still on, B is turned on first and A on the next tick.
                for (int i = loads.Count - 1; i >= 0; i--)
                {
                    var load = loads[i];
                    if (!load.isOn())
                    {
                        //turn on first load
                        if (!load.isManual())
                        {
                            load.turnOn();
                            baseObject.EVEdebug("Power consumption regular , turning ON [" + ((EVEParameter)load.onoff).parameterID + "]" + load.onoff.parameterName);
                            delayOnTime.Start();
                            break;
                        }
                    }
                }
            }
            baseObject.EVEdebug("Timer OFF "+ delayOffTime.Enabled);
            baseObject.EVEdebug("Timer ON "+ delayOnTime.Enabled);
        }

        /// <summary>
        /// Default arguments let it be attached to Change events or called with no arguments.
        /// </summary>
        private void meterChange(object sender = null, ComponentChangeEventArgs ca = null)
        {
            // With no disable parameter, control is always active.
            if(disable != null)
                if(disable.getValueAsBoolean()) return;

            if (instantPower == null) return;
            double currentValue = instantPower.getValueAsDouble();
            double finalValue = 0;

            if (customizablemaxthreshold != null)
            {
                finalValue = customizablemaxthreshold.getValueAsDouble();
            } else
            {
                // Without a custom parameter the string threshold is used; an unparsable value
                // gives 0 and ends the method below.
                Double.TryParse(maxpowerthreshold, out finalValue);
            }


            // A threshold of 0 or less disables control, and sopraSoglia keeps its old value.
            // Example: with a threshold of 3500 and a reading of 3600, it becomes true.
            if (finalValue > 0)
            {
                sopraSoglia = currentValue > finalValue;
            } else
            {
                return;
            }


            //ALGO
            if (sopraSoglia)
            {
                // Arming only when idle stops repeated meter changes from re-arming a countdown
                // that is already running; stopping the opposite timer leaves just one direction
                // pending.
                if (!delayOffTime.Enabled)
                {
                    delayOffTime.Start(); //start delay Time
                    delayOnTime.Stop();
                    baseObject.EVEdebug("Delay OFF started");
                }
            }
            else
            {
                if (!delayOnTime.Enabled)
                {
                    delayOnTime.Start();
                    delayOffTime.Stop();
                    baseObject.EVEdebug("Delay ON started");
                }
            }
           
        }

        public Logic.Components.EVE.EVEInfo mainComponent;
        public Logic.Components.EVE.EVEParameter source;
        public LoadControl_Plugin.LoadControl_Base baseObject;

        public string componentEnabled;
        public EVEParameter consumptionmeter; // Misuratore
        public EVEParameter customizablemaxthreshold; //parametro personalizzato superamento soglia
        public EVEParameter disable;
        public string maxpowerthreshold;
        public string shutoffdelay;
        public string powerondelay;

    }
}
