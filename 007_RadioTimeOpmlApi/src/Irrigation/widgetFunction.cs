/*
 * Runs a timed watering sequence for one irrigation widget. Turning the start switch on loads the
 * garden zones from the main component's JSON, and a one-second timer then opens each zone's
 * actuator in turn, counts down its time, closes it, and repeats the whole list for the cycle
 * count. Turning the discharge switch on stops irrigation, and a second timer later switches that
 * valve off again. configure must run after the switch fields and actuators string are set,
 * because it resolves the actuators and attaches the handlers.
 */
using Logic.Components;
using Logic.Components.EVE;
using GarvoTix;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Timers;
using Newtonsoft.Json;
using LogicServer.Plugins.Irrigation;

namespace Irrigation
{
    public class widgetFunction : WidgetBase
    {
        public Irrigation_Plugin.Irrigation_Base baseObject;
        public string actuators = "";
        /// <summary>
        /// Passes left to run over the garden list; set from cycleCounter when irrigation starts.
        /// </summary>
        private int counter = 0;
        /// <summary>
        /// Actuators in the order they appear in the actuators JSON. A garden item's zone is an
        /// index into this list, and a UId that resolves to nothing is skipped, so every later
        /// entry moves down one place.
        /// </summary>
        private List<EVEParameter> EVEActuators = new List<EVEParameter>();
        private List<GardenModel> GardenItems = new List<GardenModel>();

        private Timer everySecond = new Timer(1000);

        private Timer dischargeTimer = new Timer();

        public EVESwitch startIrrigation;
        public EVESwitch rainSensor;
        public EVESwitch dischargevalve;
        public EVETuner cycleCounter;
        public String dischargeTimeString;

        public void configure()
        {

            if (actuators != "")
            {
                dynamic arrayOfObjects = JsonConvert.DeserializeObject(actuators);
                if (arrayOfObjects != null)
                {
                    foreach (var sequence in arrayOfObjects)
                    {
                        String uid = (String)sequence["UId"];
                        EVEParameter ref1 = baseObject.searchByParameterId(Convert.ToInt32(uid));
                        if (ref1 != null)
                        {
                            EVEActuators.Add(ref1);
                            ref1.sendIfEqual = true;
                        }
                    }
                }

                
                

            }

            if (startIrrigation != null)
            {
                startIrrigation.Change += StartIrrigation_Change;
            }
            if (dischargevalve != null)
            {
                dischargevalve.Change += Dischargevalue_Change;
                // dischargeTimeString holds seconds; for example "30" gives a 30000 ms wait before
                // the valve is switched off.
                dischargeTimer.Interval = Convert.ToInt32(dischargeTimeString) * 1000;
                dischargeTimer.Elapsed += DischargeTimer_Elapsed;
            }
            // The tick handler is attached here, but the timer only starts when irrigation is
            // switched on.
            everySecond.Elapsed += EverySecond_Elapsed;
          
            return;
        }

        /// <summary>
        /// Stops the timer so it does not repeat, making each discharge close once, then switches
        /// the discharge valve off.
        /// </summary>
        private void DischargeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            //Stop Discharge
            dischargeTimer.Stop();
            dischargevalve.updateValue(0);
                
        }

        /// <summary>
        /// Opening the valve switches irrigation off and starts the countdown that closes the valve
        /// again. Switching the valve off does nothing here.
        /// </summary>
        private void Dischargevalue_Change(object sender, ComponentChangeEventArgs ca)
        {
            //StopIrrigation
            //Open valve discharge
            if (dischargevalve.getValueAsBoolean())
            {
                if (startIrrigation != null)
                {
                    startIrrigation.updateValue(0);
                }
                dischargeTimer.Start();
            }
            
        }

        private void EverySecond_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (startIrrigation.getValueAsBoolean())
            {
                if (rainSensor != null)
                {
                    // Rain skips the tick without changing any state, so watering pauses and
                    // carries on where it left off once the sensor clears.
                    if (rainSensor.getValueAsBoolean())
                    {
                        return;
                    }
                }

                // end stays true only if no zone needed attention this tick, which means the pass
                // over the list is finished.
                bool end = true;

                if (counter > 0)
                {
                    foreach (GardenModel item in GardenItems)
                    {
                        if (item.enabled)
                        {
                            // Maps today to one bit, with Monday first. Wednesday is DayOfWeek 3,
                            // and (3+6)%7 is 2, so the bit is 4. Sunday gives (0+6)%7 = 6, so the
                            // bit is 64.
                            int dayWeek = Convert.ToInt16(Math.Pow(2, (Convert.ToInt16(DateTime.Now.DayOfWeek) + 6) % 7));
                            if ((item.maskDays & dayWeek) > 0)
                            {

                                if (!item.started)
                                {
                                    EVEActuators[item.zone].updateValue(1);
                                    end = false;
                                    item.started = true;
                                }

                                if (item.inprogresscountdown > 0)
                                {
                                    item.inprogresscountdown--;
                                    end = false;
                                }

                                // Closes the zone in the same tick its countdown reaches 0. For
                                // example, a countdown of 2 opens the zone and drops to 1 on the
                                // first tick, then reaches 0 and closes on the second. On the
                                // third tick the item leaves end true, so the loop moves on to the
                                // next zone.
                                if (item.inprogresscountdown == 0)
                                {
                                    EVEActuators[item.zone].updateValue(0);
                                }

                                // Only one zone is handled per tick, so zones water one after
                                // another in list order.
                                if (!end)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                if (end)
                {
                    // A cycle count of 2 gives two full passes. The counter goes from 2 to 1 and
                    // then from 1 to 0, and each time the list is reread from the main component,
                    // so started flags and countdowns come fresh from its JSON. The next tick with
                    // the counter at 0 turns irrigation off.
                    if (counter > 0)
                    {
                        counter--;
                        //Refresh informations garden;
                        String garden = mainComponent.getValueAsString();
                        GardenItems = GardenModel.FromJSON(garden);
                    }
                    else
                    {
                        startIrrigation.updateValue(false);
                    }
                }

            }

            

        }

        private void StartIrrigation_Change(Object sender, ComponentChangeEventArgs ca)
        {
            if (startIrrigation.getValueAsBoolean())
            {
                String garden = mainComponent.getValueAsString();
                GardenItems = GardenModel.FromJSON(garden);
                counter = cycleCounter.getValueAsInt();
                everySecond.Start();
            }
            else
            {
                // Stops the tick and turns every listed actuator off, whichever zone was running.
                everySecond.Stop();

                foreach (EVEParameter item in EVEActuators)
                {
                    item.updateValue(false);
                }
            }
            return;
        }

        
        

        
    }
}
