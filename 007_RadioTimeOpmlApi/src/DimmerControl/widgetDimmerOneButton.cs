/*
 * Turns one push button into a toggle-and-dim control. A short press flips the on/off switch.
 * Holding the button past longPressTime starts a repeating timer that steps the dimmer value
 * toward 1000 or 0. The button's toON and toOFF handlers drive a three-state status field. Both
 * System.Timers.Timer instances call back on thread-pool threads, so the status and direction
 * fields are shared across threads. Each long press reverses the dimming direction, and configure
 * must run after the public timing fields are set.
 */
using System;
using Logic.Components;
using GarvoTix;
using Logic.Components.EVE;


namespace DimmerControl
{
    public class widgetDimmerOneButton : WidgetBase, IDisposable
    {
        public DimmerControl_Plugin.DimmerControl_Base baseObject;

        public EVEParameter dimmerComponent;
        public EVEParameter scenarioUp;
        public EVEParameter scenarioDown;

        public EVEParameter pulsecomponent;
        public EVESwitch switchComponent;

        private int previous_value = 0;

        private enum direction
        {
            up,
            down
        }
        /// <summary>
        /// Flipped at the start of every long press, so starting at up means the first long press
        /// dims down, the next one up, and so on.
        /// </summary>
        private direction dimmerDirection = direction.up;


        private enum buttonStatus
        {
            none,
            clicked,
            dimming
        }

        /// <summary>
        /// Moves from none to clicked on press, from clicked to dimming when the long-press timer
        /// fires, and back to none on release.
        /// </summary>
        private buttonStatus statusButton = buttonStatus.none;




        private System.Timers.Timer longClickTimer = new System.Timers.Timer();

        private System.Timers.Timer dimming = new System.Timers.Timer();


        /// <summary>
        /// Milliseconds of hold before dimming starts; copied into longClickTimer.Interval only
        /// inside configure, so later changes have no effect, and System.Timers.Timer rejects a
        /// value of zero or less.
        /// </summary>
        public int longPressTime;
        public int delayBetweenDimmingStepsMs;
        /// <summary>
        /// Amount added or subtracted per tick on the 0..1000 dimmer scale.
        /// </summary>
        public int stepValue;
        #region IDisposable Members
        public void Dispose()
        {

        }
        #endregion


        /// <summary>
        /// Wires the button and dimmer events and both timers; call it once, since each extra call
        /// attaches every handler again.
        /// </summary>
        public void configure()
        {
            pulsecomponent.toON += new Component.ChangingHandler(Pulsecomponent_toON);
            pulsecomponent.toOFF += new Component.ChangingHandler(Pulsecomponent_toOFF);
            dimmerComponent.Change += new Component.ChangingHandler(dimmerComponent_Change);
            
            
            longClickTimer.Interval = this.longPressTime;
            longClickTimer.Elapsed += new System.Timers.ElapsedEventHandler(longClickTimer_Elapsed);

            dimming.Interval = this.delayBetweenDimmingStepsMs;
            dimming.Elapsed += new System.Timers.ElapsedEventHandler(Dimming_Elapsed);
            
        }

        private void Pulsecomponent_toOFF(object sender, ComponentChangeEventArgs ca)
        {
            // Stopping the long-press timer first means a release that comes before longPressTime
            // never starts dimming, and the status is still clicked, so the switch is toggled
            // instead.
            longClickTimer.Stop();
            if (statusButton != buttonStatus.dimming)
            {
                Boolean status = switchComponent.getValueAsBoolean();
                if (status)
                {
                    switchComponent.OFF();
                }
                else
                {
                    switchComponent.ON();
                }
            }
            dimming.Stop();
            statusButton = buttonStatus.none;
            Console.WriteLine("Button up");
        }

        /// <summary>
        /// Runs every delayBetweenDimmingStepsMs while dimming: e.g. value 950, stepValue 100,
        /// direction up gives 1050, clamped to 1000 and written back, and then the timer stops; a
        /// value already at the limit is left unchanged.
        /// </summary>
        private void Dimming_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            
            
            int value = dimmerComponent.getValueAsInt();

            if(dimmerDirection == direction.up)
            {
                if(value < 1000)
                {
                    value = value + this.stepValue;
                    if(value > 1000)
                    {
                        value = 1000;
                    }
                    if (dimmerComponent != null) dimmerComponent.updateValue(value);
                    if (scenarioUp != null) scenarioUp.updateValue("TRUE");
                    Console.WriteLine("Dimmer plugin : " + value);
                    if (value == 1000)
                    {
                        dimming.Stop();
                    }
                }
            }
            if(dimmerDirection == direction.down)
            {
                if (value > 0)
                {
                    value = value - this.stepValue;
                    if (value < 0)
                    {
                        value = 0;
                    }
                    if (dimmerComponent != null) dimmerComponent.updateValue(value);
                    if (scenarioDown != null) scenarioDown.updateValue("TRUE");
                    Console.WriteLine("Dimmer plugin : " + value);
                    if (value == 0)
                    {
                        dimming.Stop();
                    }
                }
            }
           
        }

        private void dimmerComponent_Change(object sender, ComponentChangeEventArgs ca)
        {
            EVESlider sender1 = (EVESlider)sender;
        }
        private void Pulsecomponent_toON(object sender, ComponentChangeEventArgs ca)
        {
           
            statusButton = buttonStatus.clicked;
            // Only arms the long-press check; whether this press toggles or dims is decided later,
            // by the release or by the timer.
            longClickTimer.Start();
            
        }

        private void longClickTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            longClickTimer.Stop();
            Console.WriteLine("Long click");
            statusButton = buttonStatus.dimming;
            if(dimmerDirection == direction.up)
            {
                dimmerDirection = direction.down;
            }
            else
            {
                dimmerDirection = direction.up;
            }
            dimming.Start();
        }

    }
}
