/*
 * Drives a shutter from two buttons. Every press writes value 2 to shutterComponent and restarts a
 * delay timer. When the timer fires, it writes 1 or 3, depending on which direction is pending.
 * Releasing either button stops the timer before it fires. configure must run after upButton,
 * downButton and shutterComponent are assigned, because it subscribes to their events and takes
 * the timer interval from moveDelayInt.
 */
using GarvoTix;
using Logic.Components;
using Logic.Components.EVE;
using System;
using System.Timers;

namespace ShutterControl
{
    public class shutterButton : Logic.Components.WidgetBase, IDisposable
    {
        public ShutterControl_Plugin.ShutterControl_Base baseObject;

        public EVEParameter upButton = null;
        public EVEParameter downButton = null;

        public EVEParameter shutterComponent = null;
        public int moveDelayInt;

        private enum shutterStates { stop, up, down, waitingforup, waitingfordown, undefined };
        /// <summary>
        /// Stays undefined until configure sets it to stop. Before that, no press handler is
        /// attached.
        /// </summary>
        private shutterStates state = shutterStates.undefined;

        private Timer delayBeforeMove = new Timer();

        public shutterButton()
        {
        }

        public void Dispose()
        {
        }

        public void configure()
        {
            upButton.toON += new GarvoTix.Component.ChangingHandler(UpButton_toON);
            downButton.toON += new GarvoTix.Component.ChangingHandler(DownButton_toON);
            upButton.toOFF += new GarvoTix.Component.ChangingHandler(Button_toOFF);
            downButton.toOFF += new GarvoTix.Component.ChangingHandler(Button_toOFF);
            state = shutterStates.stop;

            // System.Timers.Timer rejects an interval of zero or less, so moveDelayInt must be
            // positive before configure runs.
            delayBeforeMove.Interval = moveDelayInt;
            delayBeforeMove.Elapsed += DelayBeforeMove_Elapsed;
        }

        private void Button_toOFF(object sender, ComponentChangeEventArgs ca)
        {
            // Stopping here drops the pending move but leaves state at waitingforup or
            // waitingfordown.
            delayBeforeMove.Stop();
        }

        /// <summary>
        /// The state is not changed after the command is sent, so a later press still passes
        /// through the waiting branches. Elapsed is raised on a thread-pool thread, not on the
        /// thread that ran the button handlers.
        /// </summary>
        private void DelayBeforeMove_Elapsed(Object sender, ElapsedEventArgs e)
        {
            // Stopping first makes each start fire once.
            delayBeforeMove.Stop();
            if (state == shutterStates.waitingfordown)
            {
                shutterComponent.updateValue(1);

            }
            if (state == shutterStates.waitingforup)
            {
                shutterComponent.updateValue(3);
            }

        }

        /// <summary>
        /// The three checks run in sequence, so a press in either waiting state first drops to stop
        /// and then falls into the last branch. Example: in state waitingforup, a down press sends
        /// 2, sets stop, restarts the timer and ends in waitingfordown. After moveDelayInt ms, 1 is
        /// sent.
        /// </summary>
        private void DownButton_toON(object sender, ComponentChangeEventArgs ca)
        {
            shutterComponent.updateValue(2);

            if (state == shutterStates.waitingfordown)
            {
                delayBeforeMove.Stop();
                state = shutterStates.stop;
            }

            if (state == shutterStates.waitingforup)
            {
                delayBeforeMove.Stop();
                state = shutterStates.stop;
            }

            if (state == shutterStates.stop)
            {
                delayBeforeMove.Stop();
                delayBeforeMove.Start();
                state = shutterStates.waitingfordown;

            }
        }

        /// <summary>
        /// Mirrors DownButton_toON. Any press from stop or either waiting state ends in
        /// waitingforup with the timer restarted, and 3 is sent after the delay.
        /// </summary>
        private void UpButton_toON(object sender, ComponentChangeEventArgs ca)
        {
            shutterComponent.updateValue(2);
            if (state == shutterStates.waitingforup)
            {
                delayBeforeMove.Stop();
                state = shutterStates.stop;
            }

            if (state == shutterStates.waitingfordown)
            {
                delayBeforeMove.Stop();
                state = shutterStates.stop;
            }

            if (state == shutterStates.stop)
            {
                delayBeforeMove.Stop();
                delayBeforeMove.Start();
                state = shutterStates.waitingforup;

            }

        }
    }

}
