/*
 * Two parameter components mirror remote EVE parameters: EVETuner carries a number and EVEVRScene
 * a TRUE/FALSE string. Local writes go through updateValue, which stores the value, sends it with
 * parameterID over the shared EVEBase.oEve connection and sets the first output. Remote values
 * arrive two ways. parameterChanged converts an incoming frame straight into the value.
 * busChangeValue hands a converted value to MessageManager.add, and busChangeEvent applies a
 * Message's value under a per-instance semaphore and calls sendChange. EVEVRScene's busChangeEvent
 * also fires toON/toOFF on transitions and the _Always events on every TRUE or FALSE it applies.
 */
using syvelin.Eden;
using GarvoTix;
using System;
using System.Net.Sockets;
using System.Threading;
using System.Xml;

namespace Logic.Components.EVE
{
    /// <summary>
    /// Has only the OUT1 output; the value is stored as a double in updateValue and busChangeEvent
    /// but as an int in parameterChanged.
    /// </summary>
    public class EVETuner : EVEParameter
    {
        /// <summary>
        /// One free slot at the start makes busChangeEvent bodies run one at a time per instance; a
        /// Release beyond the 500 maximum would throw SemaphoreFullException.
        /// </summary>
        Semaphore busChangeWait = new Semaphore(1, 500);

        public EVETuner()
        {
            sendToEditor = true;
        }

        /// <summary>
        /// Sets the component type, builds originalUID once name is EVETuner, and adds the single
        /// int output; returns 1, where EVEBase.init returns 0.
        /// </summary>
        public override int init(PlugIn p)
        {
            EVEComponentType = EVEComponentTypes.EVETuner;
            plugin = p;
            setComponentInitVar();
            name = "EVETuner";
            setOriginalUID();
            addOutput("0", "0", "int", "OUT1", "", null);
            return 1;
        }

        public override string setOriginalUID()
        {
            string uid = company + "." + plugin.name + "." + name;
            originalUID = uid;
            return uid;
        }

        public override void inChanged(object sender, PropertyChangeEventArgs ca)
        {                        
        }

        public override void updateValue(object newVal, bool physical) 
        {
            //Al momento dell'inizializzazione il systemManager imposta tutti gli attuatori/componenti ad 0
            //questo spegne le cose (es su DMX) ma poi quando il midi server è pronto a lavorare riaccende le
            //cose accese, ma quelle già spente no. Per cui conviene tenere un boolean inibited impostato a true
            //all'inizio, che viene settato a false dal Logic plugin dopo alcuni secondi dall'avvio del server.
            if (inibited == true)
                return;

            double val = 0;
            // A null value becomes -1000, so the comparison below has a number to compare against
            // and almost any first real value differs and gets sent.
            if (_value == null)
                this.value = -1000;
            try
            {
                // If the conversion fails, val stays 0 and still goes through the comparison, so
                // it may be sent.
                val = Convert.ToDouble(newVal);
            }
            catch (Exception err)
            {
                Console.WriteLine(newVal);
                Console.WriteLine(err.Message);                
            }
            // Example: newVal 42.5 with stored value 40 stores 42.5, sends 42.5f and sets OUT1;
            // the same 42.5 again is skipped unless sendIfEqual or physical is true.
            if ((val != Convert.ToDouble(value) || sendIfEqual) || physical == true)
            {
                this.value = val;
                float pars = (float)Convert.ToDouble(value);
                // Sends through the static connection, so start must have created oEve;
                // parameterID is cast to uint.
                EVEBase.oEve.eve.SendParameterValueAsFloat((uint)parameterID, pars, physical);
                outputs[0].setValue(value);
            }            
        }

        public override int parameterChanged(IFrame o)
        {
            // Convert.ToInt32 rounds halves to even (2.5 gives 2, 3.5 gives 4); the result is
            // stored and sent to OUT1 only when it differs from the current value, and the method
            // returns 1 on a change and 0 otherwise.
            float val = o.GetAsFloat();            
            int cVal = Convert.ToInt32(val);
            if (_value == null || cVal != Convert.ToInt32(value))
            {
                this.value = cVal;
                outputs[0].setValue(value);
                return 1;
            }
            return 0;
        }

        public override void specific(XmlDocument xmlLogic, XmlNode comp)
        {
            XmlAttribute xmlAttr;

            xmlAttr = xmlLogic.CreateAttribute("type");
            xmlAttr.Value = "Info";
            comp.Attributes.Append(xmlAttr);

            xmlAttr = xmlLogic.CreateAttribute("value");
            // Needs a non-null value, since ToString is called on it directly.
            xmlAttr.Value = this.value.ToString();
            comp.Attributes.Append(xmlAttr);
        }

        public override string execute(string info = null)
        {
            // Re-sends the stored value to OUT1 without sending anything over the connection.
            outputs[0].setValue(value);            
            return "";
        }

        public override void busChangeValue(Object newVal, Component.eChangeType changeType)
        {
            // newVal must be an IFrame; its float is queued under the name EVEServer with
            // changeType passed through unchanged.
            IFrame newValX = ((IFrame)newVal);
            float val = newValX.GetAsFloat();
            MessageManager.add("EVEServer", null, this, val, changeType);
        }

        public override void busChangeEvent(Message msg)
        {
            // Waits up to 5000 ms for the slot; the body runs whether or not the wait succeeded.
            busChangeWait.WaitOne(5000);
            try
            {
                // Copies this instance's previousValue into the message, then sets the value from
                // msg.value converted to double and forwards the original msg.value text through
                // sendChange; any exception is swallowed, so the Release below always runs.
                lastChangeMessage = msg;
                Double val = Convert.ToDouble(msg.value);
                msg.previousValue = previousValue;
                lastChangeMessage = msg;
                this.value = val;
               
                this.content = this.value.ToString();
                sendChange(msg.value.ToString(), this, msg);
            }
            catch (System.Exception err)
            {

            }
            busChangeWait.Release();
        }
    }

    /* Simula un componente DI INPUT di GarvoTix, rispondendo 
     * al valore COME STRING.. 'TRUE' oppure 'FALSE' dal server
     * 
     * Questo controller ha alcuni eventi dedicati proprio per interfacciarsi con DMX
    */
    public class EVEVRScene : EVEParameter
    {
        /// <summary>
        /// Each instance owns its own semaphore, so busChangeEvent runs one at a time per scene, as
        /// in EVETuner.
        /// </summary>
        Semaphore busChangeWait = new Semaphore(1, 500);

        /// <summary>
        /// Each event forwards add and remove to a matching overridable delegate property, so
        /// busChangeEvent can test and invoke _toON and the others directly.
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
        /// Delegates to isActive, so it throws while no value is set.
        /// </summary>
        public override bool getValueAsBoolean()
        {
            if (isActive())
                return true;
            return false;
        }

        public bool isActive()
        {
            try
            {
                // Only TRUE and FALSE, in any case, are recognised; other text such as ON or 1
                // falls through to false.
                if (value == null)
                {
                    throw new ValueNotReady(this);
                }
                if (value.ToString().ToUpper() == "TRUE")
                    return true;
                if (value.ToString().ToUpper() == "FALSE")
                    return false;
            }
            catch (Exception err)
            {
                // A ValueNotReady is rethrown wrapped as a new ValueNotReady only when the inner
                // exception is an ArgumentNullException; any other exception is rethrown as it is.
                if (err.InnerException is ArgumentNullException)
                {
                    throw new ValueNotReady("ValueNotReady", err, this);
                }
                else throw err;
            }
            return false;
        }

        public override string execute(string info = null)
        {
            // The string cast needs IN1 to hold a string or null, since a boxed bool cannot be
            // cast to string; the result is mirrored to OUT1.
            this.value = (string)inputs[0].getValue(); //bool
            outputs[0].setValue(value);
            return "";
        }

        public EVEVRScene()
	    {
            sendToEditor = true;
	    }

        public override int init(PlugIn p)
        {
            EVEComponentType = EVEComponentTypes.EVEVRScene;
            plugin = p;
            setComponentInitVar();
            name = "EVEVRScene";
            setOriginalUID();
            // Adds one bool input and two outputs; only OUT1 is written in this class.
            addInput("0", "0", "bool", "IN1", "", null);
            addOutput("0", "0", "string", "OUT1", "", null);
            addOutput("0", "0", "int", "OUT2", "", null);
            return 1;
        }

        public override void inChanged(object sender, PropertyChangeEventArgs ca)
        {
        }

        public override void updateValue(object newValue, bool physical)
        {
            //Al momento dell'inizializzazione il systemManager imposta tutti gli attuatori/componenti ad 0
            //questo spegne le cose (es su DMX) ma poi quando il midi server è pronto a lavorare riaccende le
            //cose accese, ma quelle già spente no. Per cui conviene tenere un boolean inibited impostato a true
            //all'inizio, che viene settato a false dal Logic plugin dopo alcuni secondi dall'avvio del server.
            if (inibited == true)
                return;

            // Example: true, on or 1 send byte 1, and any other text such as false or 2 sends byte
            // 0; the stored value keeps the upper-cased text, so on is stored as ON, which
            // isActive then reads as false.
            this.value = newValue.ToString().ToUpper();
            if (value.ToString() == "TRUE" || value.ToString() == "ON" || value.ToString() == "1")
            {
                EVEBase.oEve.eve.SendParameterValueAsByte((uint)parameterID, Convert.ToByte(1), physical);
            }
            else
            {
                EVEBase.oEve.eve.SendParameterValueAsByte((uint)parameterID, Convert.ToByte(0), physical);
            }
            outputs[0].setValue(value);
            this.content = value.ToString();
        }

        public override int parameterChanged(IFrame o)
        {
            //so che è on/off..
            Byte var = (Byte)o.GetAsChar();
            value = var == 0 ? "FALSE" : "TRUE";
            this.content = value.ToString();
            outputs[0].setValue(value);
            return 1;
        }

        public override void specific(XmlDocument xmlLogic, XmlNode comp)
        {
            XmlAttribute xmlAttr;

            xmlAttr = xmlLogic.CreateAttribute("type");
            xmlAttr.Value = "Info";
            comp.Attributes.Append(xmlAttr);

            xmlAttr = xmlLogic.CreateAttribute("value");
            xmlAttr.Value = this.value.ToString();
            comp.Attributes.Append(xmlAttr);
        }

        public override void busChangeValue(Object newVal, Component.eChangeType changeType)
        {
            IFrame newValX = ((IFrame)newVal);
            // Text equal to 0 becomes FALSE and everything else TRUE before the value is queued.
            String val = newValX.GetAsUChar().ToString().ToUpper();
            if (val == "0")
                val = "FALSE";
            else
                val = "TRUE";
            MessageManager.add("EVEServer", null, this, val, changeType);

        }

        public override void busChangeEvent(Message msg)
        {
            //RICEVUTO CHE UNA PARAMETER è CAMBIATA, CONVERTO IN BOOLEAN TRUE/FALSE                        
            busChangeWait.WaitOne(5000);
            try
            {
                // previousValue is copied into the message before the value changes and is
                // replaced by the new value at the end, so transitions are judged against the last
                // value this method applied.
                msg.previousValue = previousValue;
                lastChangeMessage = msg;
                String val = msg.value.ToString().ToUpper();
                try
                {
                    //ALCUNE PARAMETER DEL SERVER POSSONO CAMBIARE "-NN" volte al secondo.. e con alcuni dispositivi 
                    //questo può crashare l'ARTnet..
                    TimeSpan dif = DateTime.UtcNow - lastChangeTime;
                    this.value = val;
                    this.content = this.value.ToString();
                    lastChangeTime = DateTime.UtcNow;
                    if (msg.previousValue == null)
                    {
                        sendChange(val, this, msg);
                    }
                    else
                    {
                        sendChange(val, this, msg);
                    }
                }
                catch
                {
                    this.value = val;
                    this.content = this.value.ToString();
                    sendChange(val, this, msg);
                }
                //oltre il send di GarvoTix faccio un invio in parallelo sotto 
                //IN PRATICA DICO VERSO OGGETTI ESTERNI i cambiamenti di VALORE.. verso onValue e offValue dei componenti
                //Questi possono quindi agire in parallelo e utilizzare MIDI o DMX
                if (msg.previousValue != null)
                {
                    // Edge events need a known previous value: FALSE to TRUE fires toON and TRUE
                    // to FALSE fires toOFF, while the first message after start (previous null)
                    // fires neither.
                    if (msg.previousValue.ToString().ToUpper() == "FALSE" && value.ToString().ToUpper() == "TRUE")
                        if (_toON != null)
                        {
                            _toON(this, new ComponentChangeEventArgs(true, "toON", this, msg));
                        }
                    if (msg.previousValue.ToString().ToUpper() == "TRUE" && value.ToString().ToUpper() == "FALSE")
                        if (_toOFF != null)
                        {
                            _toOFF(this, new ComponentChangeEventArgs(true, "toOFF", this, msg));
                        }
                }
                //ALWAYS SONO ON CONTINUO..
                if (value.ToString().ToUpper() == "TRUE")
                {
                    // Level events fire on every TRUE or FALSE applied, even without a change:
                    // TRUE followed by TRUE fires toON_Always twice and toON not at all.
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
                previousValue = value;
            }
            catch (System.Exception err)
            {
            }
            // Reached even when a handler throws, because the catch above swallows the exception,
            // so the slot is always given back.
            busChangeWait.Release();
        }
    }
}
