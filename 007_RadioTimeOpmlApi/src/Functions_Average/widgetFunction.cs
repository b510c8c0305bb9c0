/*
 * Averages one parameter into another over a window of N seconds. configure parses N and, if it is
 * positive, starts a one-second timer. Each tick adds one source sample, and every N ticks the
 * handler writes the sum divided by N to the main parameter and clears the sum.
 */
using Functions_Average_Plugin;
using Newtonsoft.Json;
using System;

namespace Functions_Average
{
    public class widgetFunction
    {
        public Functions_Average_Base baseObject = null;
        public Logic.Components.EVE.EVEParameter mainComponent;
        public Logic.Components.EVE.EVEParameter sourceComponent;
        public string everySeconds;
        int seconds = -1;
        double somma = 0;
        int ticks = 0;
        System.Timers.Timer every = new System.Timers.Timer();

        public void configure()
        {
            // TryParse sets seconds to 0 when everySeconds is null or not a number, so the timer
            // is not started.
            Int32.TryParse(everySeconds, out seconds);
            if (seconds > 0)
            {
                every.Interval = 1000;
                every.Elapsed += Every_Elapsed;
                every.Enabled = true;
            }
        }

        private void Every_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            int tick = ++ticks;
            // Publishes when the count of elapsed ticks is a multiple of seconds; with 60, once a
            // minute.
            if (tick % seconds == 0)
            {
                if (somma != 0)
                {
                    // With seconds 5 and samples summing to 20, this publishes 4.
                    double med = (somma / (double)seconds);
                    mainComponent.updateValue(med);
                }
                else
                {
                    mainComponent.updateValue(0);
                }
                somma = 0;
            }
            // The sample is added after the publish check, so the value read on a publishing tick
            // starts the next window.
            somma = somma + sourceComponent.getValueAsDouble();
        }
    }
}
