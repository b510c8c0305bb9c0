/*
 * Filters a boolean input into a delayed output. configure hooks the input's edge events. Each
 * handled edge either copies the input to the output at once or, when a validity time is set,
 * restarts a shared timer whose elapse does the copy. The copy reads the input's current value
 * rather than the edge that started it, optionally inverts it, and passes the on or off delay and
 * timer values to the output. configure must run after input, output and edge are set.
 */
using System;
using System.Timers;

using Logic;
using Logic.Components.EVE;
using GarvoTix;

namespace Signal
{
    public class widgetFunction:IDisposable
    {
        public Signal_Plugin.Signal_Base baseObject;
        public Component mainComponent;

        public EVEParameter input  = null;
        public EVEParameter output = null;

        public enum edgeType { UpDown, Up, Down };
        public edgeType edgeInput;

        public string operation; // gate function
        public string edge  ;

        /// <summary>
        /// Validity times become timer intervals in milliseconds; zero or less means the edge is
        /// applied immediately.
        /// </summary>
        public long inputValidTimeOn =0;
        public long inputValidTimeOff=0;
        public long outputOnDelay =0;
        public long outputOffDelay=0;
        public long outputOnTimer =0;
        public long outputOffTimer=0;
        /// <summary>
        /// One timer serves both edges, so a new edge restarts it with that edge's interval and
        /// discards the pending run.
        /// </summary>
        System.Timers.Timer inputValidTimer = new System.Timers.Timer();
        public void Dispose()
        {
            inputValidTimer.Dispose();
        }
        public void configure()
        {

            if (input == null) return;

            // Up/Down, Rising/Falling, BothEdges, no Edge key at all, or any other text that is
            // not one of the single edges below, subscribes both edges.
            if (edge != "Up" && edge != "Rising" && edge != "Down" && edge != "Falling")
            {
                input.toON += input_toON;
                input.toOFF += input_toOFF;
            }

            if (edge == "Up"   || edge == "Rising")   input.toON  += input_toON;
            if (edge == "Down" || edge == "Falling")  input.toOFF += input_toOFF;

            inputValidTimer.Elapsed += inputValidTimer_Elapsed;
        }

        private void inputValidTimer_Elapsed(object sender = null, System.Timers.ElapsedEventArgs e = null)
        {
            // Re-reading the input here means the last value wins: with both validity times at 500
            // ms and both edges subscribed, an input going on at 0 and off at 200 restarts the
            // timer at 200, and at 700 false is written.
            bool setValue = input.getValueAsBoolean();
            if (operation == "Invert signal")   setValue = !setValue;

            if (setValue)
            {
                baseObject.EVEdebug("Change "+ output.parameterName+ " to:" +setValue.ToString()+ " width delay " + outputOnDelay + " change timer: " + outputOnTimer);
                output.updateValue(setValue, mainComponent, outputOnDelay , outputOnTimer,!setValue );
            }
            else
            {
                baseObject.EVEdebug("Change " + output.parameterName + " to:" + setValue.ToString() + " width delay " + outputOffDelay + " change timer: " + outputOffTimer);
                output.updateValue(setValue, mainComponent, outputOffDelay, outputOffTimer,  !setValue);
            }



            // The timer repeats by default, so stopping it here makes each restart fire once; a
            // direct call for a zero validity time also cancels any pending run.
            inputValidTimer.Stop();
        }

        private void input_toON(object sender, ComponentChangeEventArgs ca)
        {
            if (inputValidTimeOn > 0)
            {
                inputValidTimer.Interval = inputValidTimeOn;
                inputValidTimer.Stop();
                inputValidTimer.Start();
            }
            else
            {
                inputValidTimer_Elapsed();
            }

        }
        private void input_toOFF(object sender, ComponentChangeEventArgs ca)
        {
            if (inputValidTimeOff > 0)
            {
                inputValidTimer.Interval = inputValidTimeOff;
                inputValidTimer.Stop();
                inputValidTimer.Start();
            }
            else
            {
                inputValidTimer_Elapsed();
            }
        }

    }
}
