/*
 * Keeps a parameter and a physical device in step. Local changes of the parameter go to the device
 * through the delegate given to the constructor, and device reports come back through
 * changeFromDevice. Each local change opens a timed window in which a device report is applied
 * only if it echoes the value just sent. When the window closes, the latest report is applied if
 * it still differs and is recent. The Change handler, the timer callback and changeFromDevice
 * share eveState, phyState, lastPhyMessage and changeInProgress.
 */
using Logic.Components.EVE;
using System;
using System.Timers;

namespace EVE.Components.EVE.Utils
{
    public class VirtualFeedbackManagerBase
    {
        
        public delegate void DelSendChangeToDevice(EVEParameter p, GarvoTix.ComponentChangeEventArgs ca);

        private EVEParameter p;
        private DelSendChangeToDevice _SendChangeToDevice;
        private int _msChangeTimerOut = 5000;
        

        /// <summary>
        /// Subscribes to the parameter's Change event and sets the timer interval to the same
        /// timeout; the timer is only started by a later change.
        /// </summary>
        public VirtualFeedbackManagerBase(EVEParameter EVEParam, int msChangeTimeOut,
            DelSendChangeToDevice SendChangeToDevice)
        {
            this.p = EVEParam;
            this._msChangeTimerOut = msChangeTimeOut;
            p.Change += P_Change;
            this._SendChangeToDevice=SendChangeToDevice;
            changeTimeOut.Elapsed += ChangeTimeOut_Elapsed;
            changeTimeOut.Interval = msChangeTimeOut;
            
        }

        private string eveState = "";
        private string phyState = "";
        private DateTime lastPhyMessage = DateTime.UtcNow;

        private void ChangeTimeOut_Elapsed(object sender, ElapsedEventArgs e)
        {
            changeTimeOut.Stop();
            changeInProgress=false;
            if(phyState!="")
            {
                if(p.getValueAsString() != phyState)
                {  
                    // A late report is adopted only if it arrived less than the timeout ago; with
                    // 5000 ms, a report 6 s old is dropped.
                    if((DateTime.UtcNow - lastPhyMessage).TotalMilliseconds < _msChangeTimerOut)
                    {
                        p.updateValue(phyState, true);
                         eveState = phyState;

                    }
                   
                    
                }
            }
            
        }

        private Timer changeTimeOut = new Timer();

        private bool changeInProgress = false;
        private void P_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            // UpdateNoChange events neither open a window nor reach the device.
            if (ca._msg.changeType == GarvoTix.Component.eChangeType.UpdateNoChange)
                return;
            changeInProgress = true;
            string newVal = p.getValueAsString();
            if (newVal != this.eveState)
            {
                _SendChangeToDevice(p, ca);
                
            }
            eveState = ca.comp.getValueAsString();
            // Stop then Start restarts the countdown, so a burst of changes keeps one window open
            // until the timeout after the last change.
            changeTimeOut.Stop();
            changeTimeOut.Start();
        }

        public virtual void changeFromDevice(string value)
        {
            lastPhyMessage = DateTime.UtcNow;
            this.phyState = value;
            Console.WriteLine("Device Value: " + value);
            if (changeInProgress == false)
            {
                Console.WriteLine("Device Value:change NOT InProgress " + value);
                p.updateValue(value, true);

            }
            else
            {
                Console.WriteLine("Device Value:change  InProgress " + value);


                Console.WriteLine("evestate: " + this.eveState);
                Console.WriteLine("phyState: " + this.phyState);
                // An empty eveState means no local value was recorded, so the report is accepted;
                // otherwise only the echo of the sent value closes the window early.
                if ((this.phyState == this.eveState) ||  (this.eveState==""))
                {
                    Console.WriteLine("Device Value:change  InProgress  ==" + value);
                    changeTimeOut.Stop();
                    changeInProgress = false;
                    p.updateValue(value, true);
                    
                }
            }
        }
    }
}
