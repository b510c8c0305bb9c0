/*
 * Models a two-state parameter whose value is held as the text "TRUE" or "FALSE" and mirrored to
 * the EVE server as byte 1 or 0. Requests come in through ON, OFF, switchReverse and the
 * updateValue overloads. These normalise the text and either send it at once or arm one of two
 * timers, so a rising or falling edge takes effect only after its own delay. Server-side changes
 * come back through parameterChanged, which stores the value directly, and through busChangeValue,
 * which queues a message. busChangeEvent then stores the message value, forwards it with
 * sendChange and raises edge and level events, one call at a time behind a semaphore. The timers
 * are state shared between the caller's thread and the timer threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;
using System.Timers;
using GarvoTix;


namespace Logic.Components.EVE
{
    public class EVESwitch : EVEParameter, IDisposable
    {
        /// <summary>
        /// Armed by updateValueWithTimeHysteresis for a FALSE-to-TRUE change; its Elapsed handler
        /// applies TRUE once the rising-edge delay has passed.
        /// </summary>
        private System.Timers.Timer timerToOn = new System.Timers.Timer(); 
        private System.Timers.Timer timerToOff = new System.Timers.Timer();

        /// <summary>
        /// Delay for each edge. When both are zero, updateValue never arms a timer. The numbers go
        /// unchanged into Timer.Interval, which System.Timers.Timer reads as milliseconds.
        /// </summary>
        private int hysteresisTimeToOn = 0;
        private int hysteresisTimeToOff = 0;

        /// <summary>
        /// Switches whose boolean states are combined by AND with a new value in
        /// updateValueNoHysteresis.
        /// </summary>
        public List<EVESwitch> ANDSwitches = new List<EVESwitch>();
        public List<EVESwitch> ORSwitches = new List<EVESwitch>();

        /// <summary>
        /// Serialises busChangeEvent, so one call's read of previousValue and its later write are
        /// not interleaved with another call's.
        /// </summary>
        private Semaphore busChangeWait = new Semaphore(1, 500);
        /// <summary>
        /// The event accessors store handlers in the overridable delegate properties, which
        /// busChangeEvent invokes directly when the matching state or edge is seen.
        /// </summary>
        public override event Component.ChangingHandler toON
        {
            add { _toON += value; }
            remove { _toON -= value; }
        }
        public override Component.ChangingHandler _toON { get; set; }

        public override event Component.ChangingHandler toOFF
        {
            add { _toOFF += value; }
            remove { _toOFF -= value; }
        }
        public override Component.ChangingHandler _toOFF { get; set; }
        public override event Component.ChangingHandler toON_Always
        {
            add { _toON_Always += value; }
            remove { _toON_Always -= value; }
        }
        public override Component.ChangingHandler _toON_Always { get; set; }

        public override event Component.ChangingHandler toOFF_Always
        {
            add { _toOFF_Always += value; }
            remove { _toOFF_Always -= value; }
        }
        public override Component.ChangingHandler _toOFF_Always { get; set; }

        
        /// <summary>
        /// Compares the state with a bool through getValueAsBoolean, so a null switch or a null
        /// value makes the comparison throw.
        /// </summary>
        public static bool operator ==(EVESwitch a, bool b)
        {
            return a.getValueAsBoolean() == b;
        }

        //operator notequal
        public static bool operator !=(EVESwitch a, bool b)
        {
            return a.getValueAsBoolean() != b;
        }

        #region Timers

        public void Dispose()
        {
            timerToOn.Dispose();
            timerToOff.Dispose();
        }

        #endregion Timers

        #region Conversions
            /// <summary>
            /// Wires each timer to its handler once. A new Timer starts disabled, and its interval
            /// is set only when updateValueWithTimeHysteresis arms it, so neither fires before
            /// then.
            /// </summary>
            public EVESwitch()
        {
                sendToEditor = true;
                timerToOn.Elapsed += new ElapsedEventHandler(timerToOn_Elapsed);
                timerToOff.Elapsed += new ElapsedEventHandler(timerToOff_Elapsed);
            }

            /// <summary>
            /// Compares the text without regard to case: "true" matches true and "False" matches
            /// false, while a null value or any other text matches neither.
            /// </summary>
            public bool Equals(bool comp)
            {
                //compare the class with a bool
                if (value == null)
                    return false;
                if (value.ToString().ToUpper() == "TRUE" && comp == true)
                    return true;
                if (value.ToString().ToUpper() == "FALSE" && comp == false)
                    return true;
                else
                    return false;
            }

            /// <summary>
            /// Delegates to isActive, so text other than TRUE or FALSE reads as false and a null
            /// value throws.
            /// </summary>
            public override bool getValueAsBoolean()
            {
                if (isActive() == true)
                    return true;
                else return false;
            }

            public override int getValueAsInt()
            {
                if (isActive() == true)
                    return 1;
                else return 0;
            }

            /// <summary>
            /// Only the exact upper-case "TRUE" yields "TRUE"; any other text, including "true",
            /// yields "FALSE", and a null value raises ValueNotReady.
            /// </summary>
            public override string getValueAsString()
            {
                if (value == null)
                {
                    throw new ValueNotReady(this);
                }
                try
                {
                    if (value.ToString() == "TRUE")
                    {
                        return "TRUE";
                    }
                    else return "FALSE";
                }
                catch (ValueNotReady e)
                {
                    throw new ValueNotReady("ValueNotReady " + EVE_ID, e, this);
                }
                catch (Exception e)
                {
                    throw e;
                }
            }

            /// <summary>
            /// Maps the state to 1 or 0. An error whose inner exception is ArgumentNullException is
            /// reported as ValueNotReady; any other error is rethrown.
            /// </summary>
            public override double getValueAsDouble()
            {
                try
                {
                    if (getValueAsBoolean() == true) return 1;
                    else if (getValueAsBoolean() == false) return 0;
                }
                catch (Exception e)
                {
                    if (e.InnerException is ArgumentNullException)
                    {
                        throw new ValueNotReady("ValueNotReady", e, this);
                    }
                    throw e;
                }

                return 0;
            }

            public override float getValueAsFloat()
            {
                try
                {
                    if (getValueAsBoolean() == true) return 1;
                    else if (getValueAsBoolean() == false) return 0;
                }
                catch (Exception e)
                {
                    if (e.InnerException is ArgumentNullException)
                    {
                        throw new ValueNotReady("ValueNotReady", e, this);
                    }
                    throw e;
                }

                return 0;
            }
        #endregion Conversions

            /// <summary>
            /// Ignores case, so "true" gives true; any text other than TRUE or FALSE gives false. A
            /// ValueNotReady raised while reading value is logged and replaced by one that names
            /// this switch; any other error, such as a null value, is logged and rethrown.
            /// </summary>
            public bool isActive()
            {
                try
                {
                    if (value.ToString().ToUpper() == "TRUE") return true;
                    else if (value.ToString().ToUpper() == "FALSE") return false;
                }
                catch (ValueNotReady)
                {
                    Console.WriteLine("Not ready " + uid + parameterName);
                    throw new ValueNotReady(this);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Not ready " + uid);
                    throw e;
                }
                return false;
            }

                #region Hysteresis process methods

        /// <summary>
        /// Runs on a thread-pool thread rather than the caller's, because no SynchronizingObject is
        /// set on the timer.
        /// </summary>
        void timerToOn_Elapsed(object sender, ElapsedEventArgs e)
        {
            applyDelayedValue(timerToOn, "TRUE");

        }

        void timerToOff_Elapsed(object sender, ElapsedEventArgs e)
        {
            applyDelayedValue(timerToOff, "FALSE");

        }

        /// <summary>
        /// Stopping first makes the auto-resetting timer fire once per arming. The delayed value is
        /// always sent with physical false, and outputs[0] and content are not touched. An
        /// inhibited switch drops the pending edge.
        /// </summary>
        private void applyDelayedValue(System.Timers.Timer timer, string newValue)
        {
            timer.Stop();
            if (inibited == true) return;
            // Sends only on a real change unless sendIfEqual is set. value is already TRUE or
            // FALSE here, because updateValue arms a timer only from those states.
            if (newValue != this.value.ToString() || sendIfEqual == true)
            {
                this.value = newValue;
                if (newValue == "TRUE") EVEBase.oEve.eve.SendParameterValueAsByte((uint)parameterID, 1, false);
                else EVEBase.oEve.eve.SendParameterValueAsByte((uint)parameterID, 0, false);
            }
        }
        #endregion Hysteresis process methods
            /// <summary>
            /// Requests TRUE through the one-argument updateValue.
            /// </summary>
            public override void ON()
        {
                updateValue("TRUE");
        }

        /// <summary>
        /// Without a component the request goes through updateValue(object, bool), where hysteresis
        /// applies. With one, it goes to the overload that also takes the component and delayms.
        /// </summary>
        public void ON(bool physical, Component comp = null, int delayms = 0)
        {
            if (comp == null) updateValue("TRUE", physical);
            else updateValue("TRUE", comp, physical, delayms);
        }
        public void OFF(bool physical, Component comp = null, int delayms = 0)
        {
            if (comp == null) updateValue("FALSE", physical);
            else updateValue("FALSE", comp, physical, delayms);
        }
        /// <summary>
        /// Shorthands that pass physical false.
        /// </summary>
        public void ON(Component comp, int delayms)
        {
            ON(false, comp, delayms);
        }
        public void OFF(Component comp, int delayms)
        {
            OFF(false, comp, delayms);
        }

        /// <summary>
        /// Unlike ON(), this calls updateValue(object, bool) directly, with physical false.
        /// </summary>
        public override void OFF()
            {
                updateValue("FALSE", false);
            }

        /// <summary>
        /// plugin and name must be set before setOriginalUID, which reads both. The single output
        /// created here is outputs[0], which updateValueNoHysteresis and parameterChanged write.
        /// </summary>
        public override int init(PlugIn p)
        {
            EVEComponentType = EVEComponentTypes.EVESwitch;
            this.typeOfComponent = eType.inOut;

            this.plugin = p;
            setComponentInitVar();
            this.name = "EVESwitch";
            setOriginalUID();
            addInput("0", "0", "", "IN1", "");
            addOutput("0", "0", "", "OUT1", "");
            return 1;
        }

        /// <summary>
        /// Joins company, plugin name and component name with dots; for company C and plugin P this
        /// gives "C.P.EVESwitch".
        /// </summary>
        public override string setOriginalUID()
        {
            string s = this.company + "." + this.plugin.name + "." + this.name;
            this.originalUID = s;
            return s;
        }

        /// <summary>
        /// Left empty, so input changes do not alter the switch.
        /// </summary>
        public override void
        inChanged(object sender, PropertyChangeEventArgs ca)
        {

        }

        /// <summary>
        /// The number is used unchanged as Timer.Interval in milliseconds; for example 1500 delays
        /// the rising edge by 1.5 s, and zero removes that edge's delay.
        /// </summary>
        public void sethysteresisTimeToOn(int sec)
        {
            hysteresisTimeToOn = sec;
        }
        public void sethysteresisTimeToOff(int sec)
        {
            hysteresisTimeToOff = sec;
        }


        /// <summary>
        /// Arms only the timer for the edge being requested. From FALSE, a TRUE request cancels any
        /// pending falling edge and starts timerToOn; from TRUE, a FALSE request does the reverse.
        /// A request equal to the stored state, or a stored value that is neither, arms nothing.
        /// value itself is changed later by the Elapsed handler.
        /// </summary>
        public void updateValueWithTimeHysteresis(object newValue, bool physical)
        {


            if (value.ToString().ToUpper() == "FALSE") //OFF situation
            {
                if (newValue.ToString().ToUpper() == "TRUE")
                {
                    if (timerToOff.Enabled == true)
                    {
                        timerToOff.Stop();
                        timerToOff.Enabled = false;
                    }

                    //ON
                    timerToOn.Interval = hysteresisTimeToOn;
                    timerToOn.Enabled = true;
                    timerToOn.Start();
                    //update the value when the timer finishes
                }
            }
            if (value.ToString().ToUpper() == "TRUE") //ON situation
            {
                if (newValue.ToString().ToUpper() == "FALSE")
                {
                    if (timerToOn.Enabled == true)
                    {
                        timerToOn.Stop();
                        timerToOn.Enabled = false;
                    }
                    //OFF
                    timerToOff.Interval = hysteresisTimeToOff;
                    timerToOff.Enabled = true;
                    timerToOff.Start();
                    //update the value when the timer finishes
                }
            }

        }
        //to know if a value was updated by the canvas or from the EVEServer
        private void updateValueNoHysteresis(object newValue, bool physical)
        {

            // On the first call value is seeded from newValue, so the change test further down
            // sees no difference and sends only when the request is physical or sendIfEqual is
            // set.
            if (inibited == true) return;
            if (this._value == null)
            {
                value = newValue.ToString().ToUpper();
            }

            try
            {
                bool boolDevice;
                // The new state is ANDed with each switch in ANDSwitches, so TRUE with one of them
                // at FALSE becomes FALSE. Convert.ToBoolean accepts only true/false text, so input
                // such as "1" or "ON" throws; the empty catch swallows that and the value goes on
                // uncombined.
                boolDevice = Convert.ToBoolean(newValue.ToString().ToUpper());
                foreach (EVESwitch comp in ANDSwitches)
                {
                    boolDevice = boolDevice && comp.getValueAsBoolean();
                }
                foreach (EVESwitch comp in ANDSwitches)
                {
                    boolDevice = boolDevice && comp.getValueAsBoolean();
                }

                newValue = boolDevice.ToString().ToUpper();
            }
            catch { }
            if ((physical == true || (newValue.ToString().ToUpper() != this.value.ToString())) || sendIfEqual == true)
            {
                this.value = newValue.ToString().ToUpper();
                if (this.value.ToString() == "TRUE") EVEBase.oEve.eve.SendParameterValueAsByte((uint)parameterID, 1, physical);
                else EVEBase.oEve.eve.SendParameterValueAsByte((uint)parameterID, 0, physical);
            }
            // Also writes the first output and content, which updateValue(object, bool) leaves
            // alone.
            this.outputs[0].setValue(this.value);

            content = this.value.ToString();

        }
        public void updateValue(bool tf)
        {
            if (tf == true) updateValue("TRUE");
            else updateValue("FALSE");
        }
        /// <summary>
        /// Only eChangeType.physical counts as a physical change; every other change type is passed
        /// on as non-physical.
        /// </summary>
        public override void updateValue(object newValue, Message msg)
        {
            if (msg.changeType == Component.eChangeType.physical) updateValue(newValue, true);
            else updateValue(newValue, false);
        }
        /// <summary>
        /// When a delay is set for the requested edge, the timer is armed and the value is applied
        /// when it ends.
        /// </summary>
        public override void updateValue(object newValue, bool physical)
        {
            // validateChangeCheck can veto the change, or rewrite newValue through ref before it
            // is normalised.
            if (inibited == true) return;
            if (validateChangeCheck(this, ref newValue) == false) return;
            // A missing value becomes the empty string so the comparisons below have text to work
            // on. Being neither TRUE nor FALSE, it skips the hysteresis branch, so the first
            // request is sent at once.
            if (this._value == null)
            {
                value = "";
            }
            // Accepts 1/0, and ON/OFF in any case, as aliases; other text passes through and is
            // upper-cased when stored.
            if (newValue.ToString() == "1") newValue = "TRUE";
            if (newValue.ToString() == "0") newValue = "FALSE";
            if (newValue.ToString().ToUpper() == "ON") newValue = "TRUE";
            if (newValue.ToString().ToUpper() == "OFF") newValue = "FALSE";
            if ((hysteresisTimeToOn != 0 || hysteresisTimeToOff != 0) && (this.value.ToString() == "TRUE" || this.value.ToString() == "FALSE"))
            {
                // Every request first cancels the pending opposite edge. Example: with value FALSE
                // and hysteresisTimeToOn 2000, a TRUE arms timerToOn for 2 s. A FALSE inside that
                // time stops timerToOn and equals the stored FALSE, so it is neither delayed nor
                // sent unless it is physical or sendIfEqual is set.
                if (newValue.ToString().ToUpper() == "TRUE") timerToOff.Stop(); else timerToOn.Stop();
                // Only a real change whose own edge has a non-zero delay is deferred; a change
                // whose edge has zero delay falls through and is sent at once.
                if (newValue.ToString().ToUpper() != this.value.ToString() && (newValue.ToString().ToUpper() == "TRUE" ? hysteresisTimeToOn : hysteresisTimeToOff) != 0)
                {
                    updateValueWithTimeHysteresis(newValue, physical);
                    return;
                }
            }
            // Sends on a change, on any physical request even when it is equal, or on every call
            // when sendIfEqual is set. TRUE goes out as byte 1 and every other stored text as 0.
            if ((physical == true || (newValue.ToString().ToUpper() != this.value.ToString())) || sendIfEqual == true)
            {
                this.value = newValue.ToString().ToUpper();
                if (this.value.ToString() == "TRUE") EVEBase.oEve.eve.SendParameterValueAsByte((uint)parameterID, 1, physical);
                else EVEBase.oEve.eve.SendParameterValueAsByte((uint)parameterID, 0, physical);
            }

        }

        /// <summary>
        /// Only the exact text FALSE turns the switch on; TRUE or any other text requests FALSE,
        /// and a null value throws.
        /// </summary>
        public void switchReverse()
        {
            if (value.ToString() == "FALSE")
                updateValue("TRUE");
            else updateValue("FALSE");

        }

        /// <summary>
        /// Applies a server value directly: byte 0 is FALSE and any other byte is TRUE. It sets
        /// value, content and outputs[0] without sending back to the server, and ignores inibited
        /// and the hysteresis timers.
        /// </summary>
        public override int parameterChanged(syvelin.Eden.IFrame o)
        {
            string var = o.GetAsUChar().ToString().ToUpper();
            if (var == "0") var = "FALSE"; else var = "TRUE";
            
            this.value = var;
            content = this.value.ToString();
            outputs[0].setValue(this.value);
            return 1;
        }



        /// <summary>
        /// Adds the subType and state attributes, then lets the base class add its own; a null
        /// value throws here.
        /// </summary>
        public override void specific(XmlDocument xmlLogic, XmlNode comp1)
        {
            XmlAttribute attr;
            attr = xmlLogic.CreateAttribute("subType");
            attr.Value = "Switch";
            comp1.Attributes.Append(attr);
            attr = xmlLogic.CreateAttribute("state");
            attr.Value = value.ToString();
            comp1.Attributes.Append(attr);
            base.specific(xmlLogic, comp1);
        }

        //triggered when component is changed from EVE Server with a parameter update
        public override void busChangeValue(object newValue, Component.eChangeType changeType)
        {
         

            // newValue must be a Frame, or the cast throws. The mapped text is only queued with
            // MessageManager, and value is not changed here.
            syvelin.Eden.Frame @var = (syvelin.Eden.Frame)newValue;
            string strRet = @var.GetAsUChar().ToString().ToUpper();
            if (strRet == "0") strRet = "FALSE"; else strRet = "TRUE";
          
            MessageManager.add("FromEVEServer", null, this, strRet, changeType);
          
        }

       //triggered when component value is updated and sends the new value to their linked end components
        public override void busChangeEvent(Message msg)
        {
            // Waits at most five seconds for a concurrent call. The release at the end runs even
            // after an error caught below.
            busChangeWait.WaitOne(5000);
            try
            {
                // The previous state comes from the last completed call, not from the message, so
                // edges are measured between consecutive messages.
                msg.previousValue = this.previousValue;
                lastChangeMessage = msg;
                string newValue = msg.value.ToString().ToUpper();
               
                // If sendChange fails, the value is stored again and sendChange is tried once
                // more. A second failure goes to the outer catch, which skips the events and
                // leaves previousValue as it was.
                try
                {

                    var state_time_changed = DateTime.UtcNow - lastChangeTime;
                    value = newValue;
                    content = this.value.ToString();
                    lastChangeTime = DateTime.UtcNow;
                    sendChange(newValue, this, msg);

                }
                catch
                {
                    
                    value = newValue;
                    content = this.value.ToString();
                    sendChange(newValue, this, msg);
                }
                // Edge events fire only on a FALSE-to-TRUE or TRUE-to-FALSE change, and the first
                // message, with no previous value, raises only the level events. Example: with
                // previous FALSE and message "true", toON fires and then toON_Always.
                if (msg.previousValue != null)
                {
                    if (msg.previousValue.ToString().ToUpper() == "FALSE" & value.ToString().ToUpper() == "TRUE")
                    if (_toON != null)
                    {
                        _toON(this, new ComponentChangeEventArgs(true, "toON", this, msg));
                    }
                    if (msg.previousValue.ToString().ToUpper() == "TRUE" & value.ToString().ToUpper() == "FALSE")
                    if (_toOFF != null)
                    {
                        _toOFF(this, new ComponentChangeEventArgs(true, "toOFF", this, msg));
                    }
                }
                // Level events fire on every message in that state, even when the state did not
                // change.
                if (value.ToString().ToUpper() == "TRUE")
                {
                    if (_toON_Always != null)
                    {

                        _toON_Always(this, new ComponentChangeEventArgs(true, "toON_Always", this, msg));
                    }
                }
                if (value.ToString().ToUpper() == "FALSE")
                {
                    if (_toOFF_Always != null)
                    {
                        _toOFF_Always(this, new ComponentChangeEventArgs(true, "toOFF_Always", this, msg));
                    }
                }

                // Recorded last, so the next call compares against this message's state.
                previousValue = this.value;
            }
            catch (Exception)
            {
              
            }

            busChangeWait.Release();
      
        }



    }
}
