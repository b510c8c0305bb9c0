/*
 * Controls a shutter through mainComponent with up and down buttons, and can stop it automatically
 * at position 500. A press while not moving the same way sends "1" for down or "3" for up.
 * Pressing the same direction again while it is moving arms a half stop, and Position_Change then
 * sends "2" once the position passes 500. MainComponent_Change copies the values the shutter
 * reports into state. configure needs mainComponent, both buttons and position assigned first.
 */
using GarvoTix;
using Logic.Components;
using Logic.Components.EVE;
using System;


namespace ShutterControl
{
    public class widgetFunction : Logic.Components.WidgetBase, IDisposable
    {
        public ShutterControl_Plugin.ShutterControl_Base baseObject;

        public EVEParameter upButton = null;
        public EVEParameter downButton = null;
        public EVEParameter downComponent = null;
        public EVEParameter stopComponent = null;
        public EVEParameter upComponent = null;
        public EVEParameter position = null;

        private enum shutterStates { stop, up, down, upHalfStop, downHalfStop, undefined };
        private shutterStates state = shutterStates.undefined;

        public widgetFunction()
        {
            ;
        }

        public void Dispose()
        {

        }

        public void configure()
        {
            upButton.toON += new GarvoTix.Component.ChangingHandler(UpButton_toON);
            downButton.toON += new GarvoTix.Component.ChangingHandler(DownButton_toON);
            mainComponent.Change += new GarvoTix.Component.ChangingHandler(MainComponent_Change);
            position.Change += new GarvoTix.Component.ChangingHandler(Position_Change);
        }

        private void Position_Change(object sender, ComponentChangeEventArgs ca)
        {
            // In upHalfStop the stop fires when the position rises above 500, and in downHalfStop
            // when it falls below 500. Because the comparisons are strict, exactly 500 never
            // triggers a stop.
            if (state == shutterStates.upHalfStop)
            {
                // If the position is already above 500 when the half stop is armed, "2" is sent on
                // the very next position change.
                if (position.getValueAsInt() > 500)
                {
                    mainComponent.updateValue("2");
                    state = shutterStates.stop;
                }
            }

            if (state == shutterStates.downHalfStop)
            {
                if (position.getValueAsInt() < 500)
                {
                    mainComponent.updateValue("2");
                    state = shutterStates.stop;
                }
            }
        }

        private void MainComponent_Change(object sender, ComponentChangeEventArgs ca)
        {
            // The cast assumes the sender is an EVEShutter. Any other component type throws
            // InvalidCastException here.
            EVEShutter s = (EVEShutter)sender;

            // A reported 1, 2 or 3 replaces any pending half stop, and other values leave state
            // untouched.
            if (s.getValueAsInt() == 1)
            {
                state = shutterStates.down;
            }

            if (s.getValueAsInt() == 2)
            {
                state = shutterStates.stop;
            }

            if (s.getValueAsInt() == 3)
            {
                state = shutterStates.up;
            }
        }

        /// <summary>
        /// Example: from stop, a down press sends "1" and sets down. A second down press sends
        /// nothing and arms downHalfStop, and the next position below 500 sends "2". A further down
        /// press while downHalfStop is armed sends "1" again and cancels the half stop.
        /// </summary>
        private void DownButton_toON(object sender, ComponentChangeEventArgs ca)
        {
            if (state == shutterStates.down)
            {
                state = shutterStates.downHalfStop;
            }
            else
            {
                mainComponent.updateValue("1");
                state = shutterStates.down;
            }
        }

        /// <summary>
        /// Mirrors DownButton_toON for the up direction, using "3" and upHalfStop.
        /// </summary>
        private void UpButton_toON(object sender, ComponentChangeEventArgs ca)
        {
            if (state == shutterStates.up)
            {
                state = shutterStates.upHalfStop;
            }
            else
            {
                mainComponent.updateValue("3");
                state = shutterStates.up;
            }
        }
    }
}
