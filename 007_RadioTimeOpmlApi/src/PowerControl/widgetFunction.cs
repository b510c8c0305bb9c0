/*
 * Keeps household power draw under a fixed limit by switching controllable loads on and off.
 * configure reads a JSON list of load parameter ids, builds each load's settings from that
 * parameter's own JSON customData, and listens to the house consumption reading and to each load's
 * virtual switch. Every consumption change runs recalc, which moves at most one load per call
 * between the activated and deactivated lists: it sheds a running load when the limit is exceeded,
 * or restores a waiting load when there is room. A shed load gets a countdown that reports the
 * remaining seconds and then turns the load back on through backToOn.
 */
using System;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Collections.Generic;

using Newtonsoft.Json;

using Logic.Components.EVE;

using GarvoTix;
using GarvoTix.libs.Utils;



using PowerControl_Plugin;





namespace PowerControl
{
    public class widgetFunction : IDisposable
    {
        
        /// <summary>
        /// Every load that was parsed in full by addLoad, whether it is running or not.
        /// </summary>
        private List<loadToControl> loadsToControl = new List<loadToControl>();
        /// <summary>
        /// Loads that are allowed to run; recalc sums and sheds only from this list.
        /// </summary>
        private List<loadToControl> loadsActivated = new List<loadToControl>();
        /// <summary>
        /// Loads that were shed or are waiting for headroom; recalc restores from this list.
        /// </summary>
        private List<loadToControl> loadsDeactivated = new List<loadToControl>();
        /// <summary>
        /// Guards the two lists; every path takes lockListActivated before lockListDeactivated.
        /// </summary>
        private Mutex lockListActivated = new Mutex();
        private Mutex lockListDeactivated = new Mutex();
        
        
        
        // input parameters
        public EVEParameter componentEnabler;
        /// <summary>
        /// configure returns without setting anything up when this is set and reads false; null
        /// counts as enabled.
        /// </summary>
        public EVEParameter componentEnabled;
        
        // input parameter
        public EVEParameter switchEnable;
        
        // input parameter
        public EVEParameter powerConsumption;
        
        // max value of power consumption
        public int maxLoad;
        
        
        public EVEParameter maxtimeloadoff;
        public EVEParameter maxtimeloadoffagain;
        
        // output power consumption of set load
        public EVEParameter totalconsumption;
        
        public EVEParameter nextchange;
        
        // json of all loads to control
        public string loads;
        
        /// <summary>
        /// Resolves the numeric ids found in the JSON into live EVE parameters.
        /// </summary>
        public PowerControl_Plugin.PowerControl_Base baseObject;
        
        public void Dispose()
        {
        }
        
        /// <summary>
        /// Has the SecondsCountdown callback signature; it does nothing and returns 0.
        /// </summary>
        public int scaduti(object o, SecondsCountdown s)
        {
            return 0;
        }
        
        /// <summary>
        /// Countdown tick callback that only prints the remaining seconds to the console.
        /// </summary>
        public int mancano(object o, SecondsCountdown s)
        {
            Console.WriteLine(s.getSecondsToTheEnd());
            return 0;
        }
        
        /// <summary>
        /// Runtime state for one controlled load: its switches, its wattage, its off-cycle length
        /// and its running countdown.
        /// </summary>
        private class loadToControl
        {
            public EVEParameter component;
            public EVESwitch switchEnable;
            /// <summary>
            /// The user-facing switch whose changes drive virtualswitch_Change; matched to loads by
            /// uid.
            /// </summary>
            public EVEParameter virtualswitch;
            /// <summary>
            /// The physical switch that recalc, backToOn and virtualswitch_Change actually turn on
            /// and off.
            /// </summary>
            public EVEParameter realswitch;
            public EVEInfo EVECountdown;
            public int cycle_on_time;
            /// <summary>
            /// Passed as the duration of the SecondsCountdown started when recalc sheds this load.
            /// </summary>
            public int cycle_off_time;
            /// <summary>
            /// Compared with the free headroom of maxLoad minus the current consumption before the
            /// load may turn on.
            /// </summary>
            public int power_consumption;
            public SecondsCountdown countdown;
        }
        
        /// <summary>
        /// Must run after the public fields are set; it reads loads, baseObject and maxLoad, and it
        /// subscribes handlers, so calling it twice would subscribe them twice.
        /// </summary>
        public void configure()
        {
            // if load control is disabled, do not configure
            if(componentEnabled != null)
                if(!componentEnabled.getValueAsBoolean())
                    return;
            
            // if switch is disabled, do not configure
            if(switchEnable != null)
                if(!switchEnable.getValueAsBoolean())
                    return;
            
            // From here on, every change in house consumption triggers recalc.
            if(powerConsumption != null)
            {
                powerConsumption.Change += PowerConsumption_Change;
            }
                
            // deserialize json content
            dynamic content = JsonConvert.DeserializeObject(loads);
            
            // Each entry supplies a UId string; ids that baseObject cannot resolve are skipped.
            foreach (dynamic load in content)
            {
                string uid = load.UId;
                
                // importing EVE parameter
                EVEParameter param = baseObject.searchByParameterId(System.Convert.ToInt32(uid));
                
                // adding load
                if(param != null)
                    addLoad(param);
            }
            
            
            // adding listenings for first time
            foreach(loadToControl x in loadsToControl)
            {
                // add switch listening
                if(x.virtualswitch != null)
                {
                    // The try covers loads whose realswitch is null or whose values cannot be read
                    // as booleans; such a load stays listed but is not mirrored.
                    x.virtualswitch.Change += virtualswitch_Change;
                    try{
                        if(x.virtualswitch.getValueAsBoolean())
                            loadsActivated.Add(x);
                        // The physical switch starts in the same state as the virtual one.
                        x.realswitch.updateValue(x.virtualswitch.getValueAsBoolean().ToString());
                    }catch {}
                }
            }
            
            // Runs an initial balance, so loads that are already on may be shed straight away if
            // consumption is over the limit.
            recalc();
        }
        
        /// <summary>
        /// Handles the user turning a load's virtual switch on or off, matching the sender to a
        /// load by uid.
        /// </summary>
        private void virtualswitch_Change(object sender, ComponentChangeEventArgs ca)
        {
            EVEParameter sw = (EVEParameter)sender;
            
            // get virtual switch current value
            bool value = sw.getValueAsBoolean();
            
            // first value of the virtual switch
            if(sw.previousValue == null)
            {
                // When the switch has no previous value, it is only copied to the real switch and
                // the load may join the activated list; no power check is made.
                foreach(loadToControl x in loadsToControl)
                {
                    if(x.virtualswitch != null)
                    {
                        if(x.virtualswitch.uid == sw.uid)
                        {
                            if(sw.getValueAsBoolean())
                            {
                                loadsActivated.Add(x);
                                x.realswitch.ON();
                                return;
                            }
                            x.realswitch.updateValue("FALSE");
                            return;
                        }
                    }
                }
            }
            
            // Switching off removes the load from whichever list holds it, stops its countdown and
            // clears its display.
            if(!value)
            {
                lockListActivated.WaitOne();
                lockListDeactivated.WaitOne();
                
                // turn off the load if it is active
                foreach(loadToControl x in loadsActivated)
                {
                    if(x.virtualswitch != null)
                    {
                        if(x.virtualswitch.uid == sw.uid)
                        {
                            // Removing inside the foreach is followed at once by break, so the
                            // enumeration does not continue over the changed list.
                            loadsActivated.Remove(x);
                            x.realswitch.OFF();
                            if(x.countdown != null)
                                x.countdown.stop();
                            if(x.EVECountdown != null)
                                x.EVECountdown.updateValue("");
                            break;
                        }
                    }
                }
                
                // turn off the load if it is waiting to be activated
                foreach(loadToControl x in loadsDeactivated)
                {
                    if(x.virtualswitch != null)
                    {
                        if(x.virtualswitch.uid == sw.uid)
                        {
                            loadsDeactivated.Remove(x);
                            x.realswitch.OFF();
                            if(x.countdown != null)
                                x.countdown.stop();
                            if(x.EVECountdown != null)
                                x.EVECountdown.updateValue("");
                            break;
                        }
                    }
                }
                lockListActivated.ReleaseMutex();
                lockListDeactivated.ReleaseMutex();
            }
            else
            {
                // Switching on applies the same headroom test that recalc uses.
                lockListActivated.WaitOne();
                lockListDeactivated.WaitOne();
                foreach(loadToControl x in loadsToControl)
                {
                    if(x.virtualswitch != null)
                        if(x.virtualswitch.uid == sw.uid)
                        {
                            // check if the load can be activated
                            int consumption = powerConsumption.getValueAsInt();
                            // Strict comparison: with maxLoad 3000 and consumption 2500 the
                            // headroom is 500, so a 400 W load turns on and a 600 W load waits.
                            if(x.power_consumption < maxLoad - consumption)
                            {
                                x.realswitch.ON();
                                loadsActivated.Add(x);
                            }
                            else
                            {
                                // No countdown is started; the load only comes on when a later
                                // recalc finds enough headroom.
                                loadsDeactivated.Add(x);
                            }
                        }
                }
                lockListDeactivated.ReleaseMutex();
                lockListActivated.ReleaseMutex();
            }
        }
        
        
        /// <summary>
        /// Builds a load from the parameter's customData JSON, which holds component ids for the
        /// switches and countdown plus the numeric cycle times and wattage.
        /// </summary>
        private void addLoad(EVEParameter c)
        {
            loadToControl ltc = new loadToControl();
            
            ltc.component = c;
            
            
            // HERE STARTS JSON SERIALIZATION PARAMETER EXTRACTION
            string str = c.customData;
            
            try
            {
                dynamic content = JsonConvert.DeserializeObject(str);
                
                
                // importing configuration (switch, etc..)
                if(content != null)
                {
                    string tmp;
                    
                    // A load marked disabled is dropped before any lookup is made.
                    tmp = content["componentEnabled"];
                    if(tmp == "false")
                        return;
                    
                    /********* IMPORT LOGIC COMPONENT ENABLE */
                    tmp = content["switchEnable"];
                    // The text "None" marks an unset component id, which leaves that field null.
                    if(tmp != "None")
                        ltc.switchEnable = (EVESwitch)baseObject.searchByParameterId(System.Convert.ToInt32(tmp));
                    
                    /********* IMPORT VIRTUAL COMPONENT TO CONTROL (VIRTUAL SWITCH) */
                    tmp = content["virtualswitch"];
                    if(tmp != "None")
                        ltc.virtualswitch = baseObject.searchByParameterId(System.Convert.ToInt32(tmp));
                    
                    /********* IMPORT COUNTDOWN COMPONENT (EVEOINFO) */
                    tmp = content["countdown"];
                    if(tmp != "None")
                    {
                        // The display is cleared as soon as the countdown component is found.
                        ltc.EVECountdown = (EVEInfo)baseObject.searchByParameterId(System.Convert.ToInt32(tmp));
                        if(ltc.EVECountdown != null)
                            ltc.EVECountdown.updateValue("", true);
                    }
                    
                    /********* IMPORT SWITCH COMPONENT (PHYSICAL SWITCH) */
                    tmp = content["realswitch"];
                    if(tmp != "None")
                        ltc.realswitch = baseObject.searchByParameterId(System.Convert.ToInt32(tmp));
    
                    loadToControl l = ltc;
                    
                    /********* IMPORT CYCLE ON TIME */
                    // time that the load in ON state
                    l.cycle_on_time = System.Convert.ToInt32((string)content["cycle_on_time"]);
                    
                    /********* IMPORT CYCLE OFF TIME */
                    // time that the load in OFF state
                    l.cycle_off_time = System.Convert.ToInt32((string)content["cycle_off_time"]);
                    
                    /********* IMPORT POWER CONSUMPTION */
                    // load power consumption in Watt
                    string pwc = content["power_consumption"];
                    ltc.power_consumption = System.Convert.ToInt32(pwc);
                    // The load is listed only after every field parses; a bad id, a failed cast or
                    // a non-numeric value jumps to the catch, and the load is left out.
                    loadsToControl.Add(ltc);
                    
                }
                
            }
            catch(Exception)
            {
                // The failure is only reported on the console; configure goes on with the next
                // load.
                Console.WriteLine("error");
            }
        }
        
        // called when power consumption of the house changes
        private void PowerConsumption_Change(object sender = null, ComponentChangeEventArgs ca = null)
        {
            recalc();
        }
        
        
        /// <summary>
        /// Publishes the wattage of the running managed loads, then makes at most one change: it
        /// sheds one load when consumption is above maxLoad, or else restores one waiting load that
        /// fits.
        /// </summary>
        private void recalc()
        {
            // check power consumption value
            
            try
            {
                // Counts only activated loads whose physical switch really reads on.
                int tested = 0;
                foreach(loadToControl x in loadsActivated)
                {
                    // testing value
                    if(x.realswitch.getValueAsBoolean())
                        tested += x.power_consumption;
                }
                
                if(totalconsumption != null)
                {
                    totalconsumption.updateValue(tested.ToString(), true);
                }
                
                // Consumption is the measured house total, which already includes the managed
                // loads that are on.
                int consumption = powerConsumption.getValueAsInt();
                
                
                // power valoue too high
                if(consumption > maxLoad)
                {
                    lockListActivated.WaitOne();
                    lockListDeactivated.WaitOne();
                    // check powers        
                    foreach(loadToControl x in loadsActivated)
                    {
                        // The first running load in list order is shed; it is turned off and moved
                        // to the deactivated list. Later changes in consumption call recalc again
                        // and shed more loads if needed.
                        if(x.realswitch.getValueAsBoolean())
                        {
                            // turn off
                            x.realswitch.OFF();
                            
                            // set countdown
                            x.countdown = new SecondsCountdown(x.cycle_off_time, backToOn, x, viewSeconds);
                            
                            // move from activated list to the deactivated one
                            loadsDeactivated.Add(x);
                            // The countdown created just above will call backToOn after
                            // cycle_off_time, and viewSeconds on each tick to show the time left.
                            loadsActivated.Remove(x);
                            
                            // exit the loop
                            break;
                        }
                    }
                    lockListActivated.ReleaseMutex();
                    lockListDeactivated.ReleaseMutex();
                }// power available for a deactivated load
                else
                {
                    // Example: maxLoad 3000 and consumption 2200 leave 800, so the first waiting
                    // load below 800 W is restored.
                    int available = maxLoad - consumption;
                    foreach(loadToControl x in loadsDeactivated)
                    {
                        if(x.power_consumption < available)
                        {
                            lockListActivated.WaitOne();
                            lockListDeactivated.WaitOne();
                            
                            // Stopping the countdown keeps backToOn from firing later for a load
                            // that has already been restored.
                            if(x.countdown != null)
                                x.countdown.stop();
                            
                            loadsDeactivated.Remove(x);
                            loadsActivated.Add(x);
                            
                            // turn on
                            x.realswitch.ON();
                            
                            if(x.EVECountdown != null)
                                x.EVECountdown.updateValue("", true);
                            
                            lockListActivated.ReleaseMutex();
                            lockListDeactivated.ReleaseMutex();
                            
                            // exit the loop
                            break;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }
        
        /// <summary>
        /// Countdown expiry callback: it puts the shed load back into the activated list and turns
        /// it on, whether or not there is headroom.
        /// </summary>
        public int backToOn(object o, SecondsCountdown s)
        {
            loadToControl ltc = (loadToControl) o;
            
            lockListActivated.WaitOne();
            lockListDeactivated.WaitOne();
            // add to activated list
            
            loadsActivated.Add(ltc);
            loadsDeactivated.Remove(ltc);
            
            // update value
            ltc.realswitch.ON();
            lockListActivated.ReleaseMutex();
            lockListDeactivated.ReleaseMutex();
            
            if(ltc.EVECountdown != null)
                ltc.EVECountdown.updateValue("");
            
            // The follow-up recalc sheds a load again if the restored one pushed consumption past
            // maxLoad.
            recalc();
            
            return 0;
        }
        
        /// <summary>
        /// Countdown tick callback that writes the remaining seconds to the load's display, or an
        /// empty value when zero remain.
        /// </summary>
        public int viewSeconds(object o, SecondsCountdown s)
        {
            loadToControl ltc = (loadToControl) o;
            
            string seconds = s.getSecondsToTheEnd().ToString();
            if(seconds == "0")
                ltc.EVECountdown.updateValue("");
            else
                ltc.EVECountdown.updateValue(s.getSecondsToTheEnd().ToString());
            return 0;
        }
        

    }
}
