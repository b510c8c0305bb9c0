/*
 * Drives a blind from a single pulse button. A press while stopped starts a move in the direction
 * opposite to the last one this button started, and a press in any other state sends 2.
 * BlindComponent_Change follows the values the blind reports, so moves and stops started elsewhere
 * update the state too. configure must run after pulseButton and blindComponent are assigned.
 */
using GarvoTix;
using Logic.Components;
using Logic.Components.EVE;
using System;
using System.Timers;


namespace ShutterControl
{
    public class shutterOnePulseButton : Logic.Components.WidgetBase, IDisposable
    {
        public ShutterControl_Plugin.ShutterControl_Base baseObject;
        public EVEParameter pulseButton = null;
        public EVEParameter blindComponent = null;

        public int moveDelayInt;

        private enum direction { up, down };
        /// <summary>
        /// Starting at down means the first press moves up (3).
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
            // Values other than 1, 2 and 3 leave the state as it was.
            int returnInt = blindComponent.getValueAsInt();
            // 1 is down and 3 is up, as in the other shutter widgets.
            if (returnInt == 1) state = shutterStates.down;
            if (returnInt == 2) state = shutterStates.stop;
            if (returnInt == 3) state = shutterStates.up;
        }

        /// <summary>
        /// lastDirection changes only here, so after the blind is moved externally the next start
        /// still alternates from this button's own last move. Example from stop: the first press
        /// sends 3, the second sends 2, and the third sends 1.
        /// </summary>
        private void pulseButton_toON(object sender, ComponentChangeEventArgs ca)
        {
            if (state == shutterStates.stop)
            {
                switch (lastDirection)
                {
                    case direction.down:
                        lastDirection = direction.up;
                        blindComponent.updateValue(3);
                        state = shutterStates.up;
                        break;
                    case direction.up:
                        lastDirection = direction.down;
                        blindComponent.updateValue(1);
                        state = shutterStates.down;
                        break;

                }
            }
            else
            {
                // Any state other than stop, including up or down reported by the blind, turns the
                // press into a stop command.
                blindComponent.updateValue(2);
                state = shutterStates.stop;
            }
        }

    }
}
