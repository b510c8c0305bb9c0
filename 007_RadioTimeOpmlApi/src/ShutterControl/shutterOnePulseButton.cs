using GarvoTix;
using Logic.Components;
using Logic.Components.EVE;
using System;
using System.Timers;


namespace ShutterControl
{
    /// <summary>
    /// Single-button shutter: from stop, a press moves in the direction opposite to the previous
    /// move; any other press stops.
    /// </summary>
    public class shutterOnePulseButton : Logic.Components.WidgetBase, IDisposable
    {
        public ShutterControl_Plugin.ShutterControl_Base baseObject;
        public EVEParameter pulseButton = null;
        public EVEParameter blindComponent = null;

        public int moveDelayInt;

        private enum direction { up, down };
        /// <summary>
        /// Starting at down means the first press moves up (1).
        /// </summary>
        private direction lastDirection = direction.down;

        private enum shutterStates { stop, up, down, waitingforup, waitingfordown, undefined };
        private shutterStates state = shutterStates.stop;

        private Timer delayBeforeMove = new Timer();

        public shutterOnePulseButton()
        {
        }

        public void Dispose()
        {

        }

        public void configure()
        {
            pulseButton.toON += new GarvoTix.Component.ChangingHandler(pulseButton_toON);
            blindComponent.Change += BlindComponent_Change;
            state = shutterStates.stop;

        }

        private void BlindComponent_Change(object sender, ComponentChangeEventArgs ca)
        {
            int returnInt = blindComponent.getValueAsInt();
            // Here 1 counts as up and 3 as down, the opposite of the mapping used in shutterOne.
            if (returnInt == 1) state = shutterStates.up;
            if (returnInt == 2) state = shutterStates.stop;
            if (returnInt == 3) state = shutterStates.down;
        }

        private void pulseButton_toON(object sender, ComponentChangeEventArgs ca)
        {
            if (state == shutterStates.stop)
            {
                // lastDirection changes only on a move started here, so a stop from elsewhere
                // keeps the alternation going.
                switch (lastDirection)
                {
                    case direction.down:
                        lastDirection = direction.up;
                        blindComponent.updateValue(1);
                        state = shutterStates.up;
                        break;
                    case direction.up:
                        lastDirection = direction.down;
                        blindComponent.updateValue(3);
                        state = shutterStates.down;
                        break;

                }
            }
            else
            {
                // Any state other than stop, including undefined, is treated as moving, so a press
                // there sends stop.
                blindComponent.updateValue(2);
                state = shutterStates.stop;
            }
        }

    }
}
