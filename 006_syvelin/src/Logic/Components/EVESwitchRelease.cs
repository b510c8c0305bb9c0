/*
 * Models a momentary switch: a TRUE is sent to the EVE server as byte 1 and is followed by a
 * request to return to FALSE. Requests enter through updateValue. Server values come back through
 * parameterChanged, which stores them directly, and through busChangeValue, which queues a
 * message. busChangeEvent then stores the message value, forwards it and raises edge and level
 * events. A single-slot semaphore serialises busChangeEvent, and previousValue, written at the end
 * of each call, is the state the next call compares against.
 */
using System;
using System.Linq;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;
using syvelin.Eden;
using GarvoTix;

namespace Logic.Components
{
    namespace EVE
    {

        public class EVESwitchRelease : EVEParameter
        {
            /// <summary>
            /// A single slot, so only one busChangeEvent runs its body at a time unless the
            /// five-second wait runs out.
            /// </summary>
            private Semaphore busChangeWait = new Semaphore(1, 1);

            /// <summary>
            /// Handlers are kept in the overridable delegate properties, which busChangeEvent
            /// invokes.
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

            #region Conversions
            
            public EVESwitchRelease() 
            {
                sendToEditor = true;
              }

            #endregion Conversions
            #region ON evaluation

            
            /// <summary>
            /// Maps the state to 1 or 0 through getValueAsBoolean, which reads a null value as
            /// false. An error carrying an ArgumentNullException inside becomes ValueNotReady.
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
            #endregion
            /// <summary>
            /// plugin and name are set before setOriginalUID, which reads both. outputs[0], written
            /// by updateValue and parameterChanged, is created here.
            /// </summary>
            public override int init(PlugIn p)
            {
                EVEComponentType = EVEComponentTypes.EVESwitchRelease;
                this.plugin = p;
                setComponentInitVar();
                this.name = "EVESwitchRelease";
                setOriginalUID();
                addInput("0", "0", "", "IN1", "");
                addOutput("0", "0", "", "OUT1", "");
                typeOfComponent = eType.inOut;
                return 1;
            }
            /// <summary>
            /// For company C and plugin P this gives "C.P.EVESwitchRelease".
            /// </summary>
            public override string setOriginalUID()
            {
                string s = this.company + "." + this.plugin.name + "." + this.name;
                this.originalUID = s;
                return s;
            }

            /// <summary>
            /// Input changes are ignored.
            /// </summary>
            public override void
                inChanged(object sender, PropertyChangeEventArgs ca)
            {

            }

            public override bool getValueAsBoolean()
            {
                if (isActive() == true)
                    return true;
                else return false;
            }

            //to know if a value was updated by the canvas or from the EVEServer
            public override void updateValue(object newValue, bool physical)
            {
                // An inhibited switch ignores every request and leaves the output untouched.
                if (inibited == true) return;
                bool firstValue = this._value == null;
                if (firstValue)
                {
                    value = newValue.ToString().ToUpper();
                }

                

                // A TRUE that matches the stored value and is not physical is not sent again
                // unless sendIfEqual is set or no value was stored yet.
                if ((physical == true || (newValue.ToString().ToUpper() != this.value.ToString())) || sendIfEqual == true || firstValue)
                {
                    // The stored text is upper-cased but not normalised, so an input of 1 is
                    // stored as "1" and still sends byte 1; any text other than TRUE or 1 sends 0.
                    this.value = newValue.ToString().ToUpper();
                    if ((this.value.ToString() == "TRUE") || (this.value.ToString() == "1"))
                    {
                        // After byte 1, a FALSE is requested through the overload that takes a
                        // component, passing this switch, physical true and 500.
                        EVEBase.oEve.eve.SendParameterValueAsByte((uint)parameterID, 1, physical);
                        //the switch release return to false automatically after the triggering of the release instruction of the machine
                        updateValue("FALSE", this, true, 500);
                    }
                    else EVEBase.oEve.eve.SendParameterValueAsByte((uint)parameterID, 0, physical);
                }
                // The output and content are updated on every call that is not inhibited, even
                // when nothing was sent.
                this.outputs[0].setValue(this.value);

                content = this.value.ToString();

              
            }

            /// <summary>
            /// Byte 0 maps to FALSE and any other byte to TRUE; the value is stored without being
            /// sent back to the server.
            /// </summary>
            public override int parameterChanged(IFrame o)
            {
                string var = o.GetAsUChar().ToString().ToUpper();
                if (var == "0") var = "FALSE"; else var = "TRUE";
                
                this.value = var;
                content = this.value.ToString();
                outputs[0].setValue(this.value);
                return 1;
            }

            

            /// <summary>
            /// Adds subType SwitchRelease and the current state, then the base attributes; a null
            /// value throws at value.ToString().
            /// </summary>
            public override void specific(XmlDocument xmlLogic, XmlNode comp1)
            {
                XmlAttribute attr;
                attr = xmlLogic.CreateAttribute("subType");
                attr.Value = "SwitchRelease";
                comp1.Attributes.Append(attr);
                attr = xmlLogic.CreateAttribute("state");
                attr.Value = value.ToString();
                comp1.Attributes.Append(attr);
                base.specific(xmlLogic, comp1);
            }
            /// <summary>
            /// Unlike the isActive of EVESwitch, a null value or any error reads as false instead
            /// of throwing. The comparison ignores case, and other text such as "1" reads as false.
            /// </summary>
            public bool isActive()
            {
                try
                {
                    if (value == null) return false;
                    if (value.ToString().ToUpper() == "TRUE") return true;
                    else if (value.ToString().ToUpper() == "FALSE") return false;
                }
                catch
                {
                }

                return false;
            }

            
            //triggered when component is changed from EVE Server with a parameter update
            public override void busChangeValue(object newValue, Component.eChangeType changeType)
            {
               
                // newValue must be a Frame. The mapped text is queued under the source
                // "EVEServer", and value is left unchanged here.
                syvelin.Eden.Frame @var = (syvelin.Eden.Frame)newValue;
                string strRet = @var.GetAsUChar().ToString().ToUpper();
                if (strRet == "0") strRet = "FALSE"; else strRet = "TRUE"; 
                
                MessageManager.add("EVEServer", null, this, strRet, changeType);
              
            }


        public override void busChangeEvent(Message msg)
        {
            // Waits up to five seconds for another call to finish.
            busChangeWait.WaitOne(5000);
            try
            {
                // Edges compare against the state left by the previous call.
                msg.previousValue = this.previousValue;
                lastChangeMessage = msg;
                string newValue = msg.value.ToString().ToUpper();
                try
                {
                    
                    var state_time_changed = DateTime.UtcNow - lastChangeTime;

                    value = newValue;
                    content = this.value.ToString();

                    lastChangeTime = DateTime.UtcNow;
                    if (msg.previousValue == null)
                    {
                        sendChange(newValue, this, msg);
                  
                    }
                    else
                    {
                        sendChange(newValue, this, msg);
                    }
                }
                catch
                {
                    // If sendChange throws, the value is stored again and forwarded once more;
                    // lastChangeTime is then not updated.
                    value = newValue;
                    content = this.value.ToString();
                    sendChange(newValue, this, msg);
                }
                if (msg.previousValue != null)
                {
                    // Edges here read msg.value rather than the stored value, and with no previous
                    // value only the level events below fire. Example: with previous FALSE and
                    // message "True", toON fires and then toON_Always.
                    if (msg.previousValue.ToString().ToUpper() == "FALSE" & msg.value.ToString().ToUpper() == "TRUE")
                        if (_toON != null)
                    {
                        _toON(this, new ComponentChangeEventArgs(true, "toON", this, msg));
                    }
                    if (msg.previousValue.ToString().ToUpper() == "TRUE" & msg.value.ToString().ToUpper() == "FALSE")
                    if (_toOFF != null)
                    {
                        _toOFF(this, new ComponentChangeEventArgs(true, "toOFF", this, msg));
                    }
                }
                // Level events fire on every TRUE or FALSE message, whether or not the state
                // changed.
                if (msg.value.ToString().ToUpper() == "TRUE")
                {
                    if (_toON_Always != null)
                    {
                       
                        _toON_Always(this, new ComponentChangeEventArgs(true, "toON_Always", this, msg));
                    }
                }
                if (msg.value.ToString().ToUpper() == "FALSE")
                {
                    if (_toOFF_Always != null)
                    {
                        _toOFF_Always(this, new ComponentChangeEventArgs(true, "toOFF_Always", this, msg));
                    }
                }

                // Set only when the whole sequence succeeds; after a caught error, the next call
                // compares against the older state.
                previousValue = this.value;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            // Release is guarded because, after a timed-out wait, the slot was never taken, and
            // releasing past the maximum of one throws SemaphoreFullException.
            try
            {
                busChangeWait.Release();
            }
            catch (Exception) { }

        }



    }
}
}
