/*
 * Switches a controlled component on and off by comparing a power meter reading against off and on
 * thresholds. configure subscribes to changes on the meter and on a manual switch, prepares an
 * optional hold timer and switches the controlled component on. Each meter change runs
 * powerMeter_Change, which, while the activator allows it, switches off below an off threshold and
 * switches on above an on threshold, starting the hold timer. While that timer runs, switch-off is
 * suppressed; when it elapses it stops and re-runs the evaluation. The public fields are read by
 * configure, so they must be set before it is called.
 */
#region

using System;
using System.Collections.Generic;
using System.Timers;
using GarvoTix;
using Logic.Components.EVE;
using SurplusControl_Plugin;

#endregion

namespace SurplusControl
{
    public class widgetFunction
    {
        /// <summary>
        /// A value of -1 means the numeric threshold is unused; these are checked in addition to
        /// the thresholds read from offLevelComponent and onLevelComponent.
        /// </summary>
        public int offLevel = -1;
        public int onLevel = -1;
        /// <summary>
        /// Hold length in units of ten seconds, and zero disables the hold.
        /// </summary>
        public int keepOn = 0;
        /// <summary>
        /// Enabled is true only while a hold is running, which is what the switch-off branches
        /// test.
        /// </summary>
        public Timer keepOnTimer = new Timer();
        public EVEInfo mainComponent;
        public EVEParameter source;
        public SurplusControl_Base baseObject;
        public string componentEnabled;
        public EVEParameter powerMeter;
        public EVEParameter activator;
        public EVEParameter manual;
        public EVEParameter offLevelComponent;
        public EVEParameter onLevelComponent;
        public EVEParameter componentToControl;
        private List<EVEParameter> destinations = new List<EVEParameter>();

        /// <summary>
        /// Nothing is subscribed unless componentEnabled is exactly the string "true" and
        /// componentToControl is set.
        /// </summary>
        public void configure()
        {
            if (componentEnabled == "true")
            {
                if (componentToControl != null)
                {
                    if (powerMeter != null)
                    {
                        powerMeter.Change += powerMeter_Change;
                    }
                    if (manual != null)
                    {
                        manual.Change += manual_Change;
                    }
                    if (keepOn > 0)
                    {
                        // The interval is in milliseconds, so keepOn 3 gives 1000 * 3 * 10 = 30000
                        // ms.
                        keepOnTimer.Interval = 1000 * keepOn * 10;
                        keepOnTimer.Elapsed += keepOnTimer_Elapsed;
                    }
                    // The component starts switched on whatever the current meter reading.
                    componentToControl.updateValue((object)"true");
                }
            }
        }

        /// <summary>
        /// Stopping first makes the hold one-shot, and the re-evaluation then switches the
        /// component off if the reading is still below an off threshold.
        /// </summary>
        private void keepOnTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            keepOnTimer.Stop();
            baseObject.EVEdebug("Timer stopped: " + mainComponent.parameterName);
            powerMeter_Change();
            
        }

        /// <summary>
        /// The sender is cast to EVESwitch and its string value is copied onto the controlled
        /// component.
        /// </summary>
        private void manual_Change(object sender, ComponentChangeEventArgs ca)
        {
            componentToControl.updateValue(((EVESwitch)sender).getValueAsString());
            // A manual change clears the activator, which suspends automatic control until it is
            // set again.
            if (activator != null) activator.updateValue(false);
            // With an activator present this evaluation does nothing, because the activator was
            // just cleared; with no activator the thresholds are applied at once and can override
            // the manual setting.
            powerMeter_Change();
        }

        private void powerMeter_Change(object sender = null, ComponentChangeEventArgs ca = null)
        {
            try
            {
                // With no activator configured, automatic control is always on.
                bool activatorStatus = true;
                if (activator != null)
                {
                    activatorStatus = activator.getValueAsBoolean();
                }
                if (activatorStatus)
                {
                    // powerMeter must be non-null here; a failure is caught and logged below.
                    double value = powerMeter.getValueAsDouble();

                    if (offLevelComponent != null)
                    {
                        if (value < offLevelComponent.getValueAsDouble())
                        {
                            if (((EVESwitch)componentToControl).isActive())
                            {
                                // A running hold timer blocks switch-off, keeping the component on
                                // for the full hold after it was switched on.
                                if (!keepOnTimer.Enabled)
                                {
                                    baseObject.EVEdebug("On component: " + mainComponent.parameterName + " | Subproduction detected for component " + 
                                        powerMeter.parameterName + " | Power consumption: " + value + " | Level component: " + 
                                        offLevelComponent.getValueAsDouble() + "| Switch off component: " + componentToControl.parameterName);
                                    componentToControl.updateValue("false");
                                }
                            }
                        }
                    }
                    if (offLevel != -1)
                    {
                        if (value < offLevel)
                        {
                            if (((EVESwitch)componentToControl).isActive())
                            {
                                if (!keepOnTimer.Enabled)
                                {
                                    baseObject.EVEdebug("On component: " + mainComponent.parameterName + 
                                        " |Subproduction detected for component " + powerMeter.parameterName + 
                                        " | Power consumption: " + value + " | Level numeric: " + offLevel + "| Switch off component: " 
                                        + componentToControl.parameterName);
                                    componentToControl.updateValue("false");
                            }
                        }
                    }
                    }
                    // The on checks run after the off checks in the same pass and use a strict
                    // greater-than. With offLevel 100 and onLevel 500, a reading of 50 switches an
                    // active component off, and 600 switches an inactive one on and starts the
                    // hold.
                    if (onLevelComponent != null)
                    {
                        if (value > onLevelComponent.getValueAsDouble())
                        {
                            if (!((EVESwitch)componentToControl).isActive())
                            {
                                baseObject.EVEdebug("On component: " + mainComponent.parameterName + " |Production detected for component " +
                                        powerMeter.parameterName + " | Power consumption: " + value + " | Level component: " + 
                                        onLevelComponent.getValueAsDouble() + "| Switch on component: " + componentToControl.parameterName);
                                    componentToControl.updateValue("true");
                                    // Start restarts the hold from each switch-on; with keepOn
                                    // zero there is no hold.
                                    if (keepOn > 0) keepOnTimer.Start();
                            }
                        }
                    }
                    if (onLevel != -1)
                    {
                        if (value > onLevel)
                        {
                            if (!((EVESwitch)componentToControl).isActive())
                            {
                                baseObject.EVEdebug("On component: " + mainComponent.parameterName + " |Production detected for component "
                                        + powerMeter.parameterName + " | Power consumption: " + value + " | Level numeric: " + offLevel + 
                                        "| Switch off component: " + componentToControl.parameterName);
                                componentToControl.updateValue("true");
                                if (keepOn > 0) keepOnTimer.Start();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged and not rethrown, including a failed EVESwitch cast when
                // componentToControl is of another type.
                baseObject.EVEdebug("Error: " + ex.Message);
            }
        }
    }
}
