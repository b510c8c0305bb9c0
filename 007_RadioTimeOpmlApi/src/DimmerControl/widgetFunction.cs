/*
 * Controls a dimmable light with two buttons. A short press on up turns the light on, and a short
 * press on down turns it off. Holding either button past longPressTime starts a repeating timer
 * that raises or lowers the dimmer value by stepValue within 0..1000. Each button has its own
 * status field, long-press timer and dimming timer. Pressing one button stops the other's timers,
 * though a down press does this only while the switch is on. Timer callbacks run on thread-pool
 * threads.
 */
using System;
using Logic.Components;
using GarvoTix;
using Logic.Components.EVE;

using System.Timers;

namespace DimmerControl
{
    public class widgetFunction : WidgetBase, IDisposable
    {
        public DimmerControl_Plugin.DimmerControl_Base baseObject;

        public EVEParameter upComponent;
        public EVEParameter downComponent;
        public EVEParameter dimmerComponent;
        public EVEParameter scenarioUp;
        public EVEParameter scenarioDown;
        public EVEParameter component;
        public EVESwitch onOffComponent;


        private int previous_value = 0;

        private enum buttonStatus
        {
            none,
            clicked,
            dimming
        }

        /// <summary>
        /// Each moves from none to clicked on press, from clicked to dimming when its long-press
        /// timer fires, and back to none on release; release acts on the switch only when dimming
        /// never started.
        /// </summary>
        private buttonStatus statusButtonUp = buttonStatus.none;
        private buttonStatus statusButtonDown = buttonStatus.none;

        private System.Timers.Timer tup = new System.Timers.Timer();
        private System.Timers.Timer tdown = new System.Timers.Timer();

        private System.Timers.Timer dimmingUp = new System.Timers.Timer();
        private System.Timers.Timer dimmingDown = new System.Timers.Timer();

        public string mode;

        public int longPressTime;
        public int delayBetweenDimmingStepsMs;
        public int stepValue;
        #region IDisposable Members
        public void Dispose()
        {

        }
        #endregion


        /// <summary>
        /// Call once after the public timing fields are set, because the intervals are copied here
        /// and each call adds another set of handlers.
        /// </summary>
        public void configure()
        {
            upComponent.toON += new Component.ChangingHandler(UpButton_toON);
            downComponent.toON += new Component.ChangingHandler(DownButton_toON);
            upComponent.toOFF += new Component.ChangingHandler(UpButton_toOFF);
            downComponent.toOFF += new Component.ChangingHandler(DownButton_toOFF);
            dimmerComponent.Change += new Component.ChangingHandler(dimmerComponent_Change);
            
            
            tdown.Elapsed += new System.Timers.ElapsedEventHandler(tdown_Elapsed);
            tdown.Interval = this.longPressTime;
            tup.Interval = this.longPressTime;
            tup.Elapsed += new System.Timers.ElapsedEventHandler(Tup_Elapsed);
            dimmingDown.Interval = this.delayBetweenDimmingStepsMs;
            dimmingDown.Elapsed += new System.Timers.ElapsedEventHandler(DimmingDown_Elapsed);
            dimmingUp.Interval = this.delayBetweenDimmingStepsMs;
            dimmingUp.Elapsed += new System.Timers.ElapsedEventHandler(DimmingUp_Elapsed);
            //I need to know if the variable is updated in the same way I can set it, for example if upComponent.value is TRUE and Position.setValue(TRUE) is totruggered
            //This is important for the scenario.
            onOffComponent.sendIfEqual = true;
        }

        /// <summary>
        /// Stops itself once 1000 is reached: e.g. value 980 with stepValue 50 gives 1030, clamped
        /// to 1000 and written, and then the timer stops. A value already at 1000 is left alone.
        /// </summary>
        private void DimmingUp_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            int value = dimmerComponent.getValueAsInt();

            
                if (value < 1000)
                {
                    value = value + this.stepValue;
                    if (value > 1000)
                    {
                        value = 1000;
                    }
                    if (dimmerComponent != null) dimmerComponent.updateValue(value);
                    if (scenarioUp != null) scenarioUp.updateValue("TRUE");
                    Console.WriteLine("Dimmer plugin : " + value);
                    if (value == 1000)
                    {
                        dimmingUp.Stop();
                    }
                }
           
        }

        /// <summary>
        /// Unlike the up step, this also runs at exactly 0: 0 minus stepValue clamps back to 0, is
        /// written once more with the scenario flag, and the timer stops. From 30 with stepValue 50
        /// it goes to -20, clamped to 0.
        /// </summary>
        private void DimmingDown_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            int value = dimmerComponent.getValueAsInt();
           
                if (value >= 0)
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
                        dimmingDown.Stop();
                    }
                }
            
        }

        private void Position_Change(object sender, ComponentChangeEventArgs ca)
        {
           
        }
        private void dimmerComponent_Change(object sender, ComponentChangeEventArgs ca)
        {
            EVESlider sender1 = (EVESlider)sender;
        }

        private void DownButton_toON(object sender, ComponentChangeEventArgs ca)
        {
            Console.WriteLine("Down ON");
            // With the light off, the press starts no timer and leaves the down status at none.
            if(onOffComponent.getValueAsBoolean() == true)
            {
                
                statusButtonDown = buttonStatus.clicked;
                tup.Stop();
                dimmingUp.Stop();
                tdown.Start();
            }
        }

        private void DownButton_toOFF(object sender, ComponentChangeEventArgs ca)
        {
            Console.WriteLine("status ==================" + statusButtonDown);
            // Because the status stays none when the press was ignored, releasing down with the
            // light already off still sends an off update.
            if (statusButtonDown != buttonStatus.dimming)
            {
                Console.WriteLine("sono dentro la if");
                onOffComponent.updateValue("false", true);
                Console.WriteLine("ho messo a off");
            }
            dimmingDown.Stop();
            tdown.Stop();
            statusButtonDown = buttonStatus.none;
            Console.WriteLine("Down OFF");
        }

        private void tdown_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Console.WriteLine("Long click");
            statusButtonDown = buttonStatus.dimming;
            tdown.Stop();
            dimmingDown.Start();
        }

        private void UpButton_toON(object sender, ComponentChangeEventArgs ca)
        {
            Console.WriteLine("UP ON");
            // Turning the switch on at press time means the light is already on before any up
            // dimming starts.
            statusButtonUp = buttonStatus.clicked;
            tdown.Stop();
            dimmingDown.Stop();
            tup.Start();
            if (onOffComponent.getValueAsBoolean() == false)
                onOffComponent.ON();
                        
        }

        private void Tup_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Console.WriteLine("Long click");
            statusButtonUp = buttonStatus.dimming;
            
            tup.Stop();
            dimmingUp.Start();
        }

        private void UpButton_toOFF(object sender, ComponentChangeEventArgs ca)
        {
            // A short up press sends ON again on release, even though the press itself already
            // turned the switch on.
            if (statusButtonUp != buttonStatus.dimming)
            {
                    onOffComponent.ON();               
            }
            dimmingUp.Stop();
            tup.Stop();
            statusButtonUp = buttonStatus.none;
            Console.WriteLine("UP OFF");
        }

    }
}
