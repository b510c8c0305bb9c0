/*
 * Turns a light switch into a delayed fan control. When the input switch turns on, the output is
 * set TRUE after delayBeforeStart seconds. When it turns off, the output is set FALSE with fanTime
 * seconds passed along, but only if the fan was actually started. configure must run after input,
 * output and baseObject are assigned, and a single timer per widget carries the pending start.
 */
using System;
using System.Threading;
using GarvoTix;
using Logic.Components;
using Logic.Components.EVE;
using System.Timers;

namespace BathRoom
{
    public class widgetFunction : IDisposable
    {
        public BathRoom_Plugin.BathRoom_Base baseObject;
        /// <summary>
        /// True only after the output has been set TRUE; it decides whether switching off sends
        /// FALSE or only cancels a pending start.
        /// </summary>
        bool fanAttivata = false;

        public EVESwitch input;
        public EVESwitch output;
        public EVESwitch sensor;
        public string delayBeforeStart;
        public string fanTime;
        
        public void Dispose()
        {
            inputValidTimer.Dispose();
        }

        public void configure()
        {
            input.Change += input_changed;
            output.sendIfEqual = true;
            output.updateValue("FALSE");
            inputValidTimer.Elapsed += inputValidTimer_Elapsed;
        }

        /// <summary>
        /// The optional parameters let input_changed call this directly when there is no delay, and
        /// stopping the timer keeps it from firing again.
        /// </summary>
        void inputValidTimer_Elapsed(object sender = null, ElapsedEventArgs e = null)
        {
            baseObject.EVEdebug("Delay time passato: " + input.parameterName + " " + input.parameterID);
            inputValidTimer.Stop();
            output.updateValue("TRUE", true);
            fanAttivata = true;
        }
 

        System.Timers.Timer inputValidTimer = new System.Timers.Timer();

        void input_changed(object sender, ComponentChangeEventArgs ca)
        {
            EVEParameter verifiedParameter = (EVEParameter)sender;
            // A sender that is not an EVESwitch leaves this false, so it is handled as the light
            // turning off.
            bool switchStatus = false;
            if (verifiedParameter.EVEComponentType == Logic.Components.EVE.EVEComponentTypes.EVESwitch)
            {
                EVESwitch verifiedSwitch = (EVESwitch)verifiedParameter;
                switchStatus = verifiedSwitch.getValueAsBoolean();
            }

            if (switchStatus)
            {
                baseObject.EVEdebug("Luce accesa: " + verifiedParameter.parameterName + " " + verifiedParameter.parameterID);
                int delay = 0;
                // An empty or non-numeric value leaves delay at 0, which starts the fan at once;
                // "30" gives a 30000 ms interval.
                int.TryParse(delayBeforeStart,out delay);
                
                if (delay > 0)
                {
                    inputValidTimer.Interval = delay * 1000;
                    // Stop then Start restarts the countdown, so repeated on events push the start
                    // back instead of stacking.
                    inputValidTimer.Stop();
                    inputValidTimer.Start();
                }
                else
                {
                    inputValidTimer_Elapsed();
                }
            }
            else
            {
                baseObject.EVEdebug("Luce spenta: " + verifiedParameter.parameterName + " " + verifiedParameter.parameterID);
                baseObject.EVEdebug("Fan: " + fanAttivata.ToString());
                if (fanAttivata)
                {
                    int time = 0;
                    int.TryParse(fanTime, out time);
                    output.updateValue("FALSE", baseObject, time * 1000);
                }
                else
                {
                    inputValidTimer.Stop();
                }
                fanAttivata = false;
            }
        }
        
      
    }
}
