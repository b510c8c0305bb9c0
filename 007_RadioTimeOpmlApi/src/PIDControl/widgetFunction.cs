using System;
using System.Globalization;
using GarvoTix;
using Logic.Components.EVE;
using PID_Plugin;

namespace PIDControl
{
    /// <summary>
    /// One instance per PID widget: a closed loop that reads setpoint and feedback and writes the
    /// controller output to destination. Gains come from proportional, integral and derivative;
    /// the ranges are the min..max of the parameters when they are sliders, else 0..100.
    /// </summary>
    public class widgetFunction
    {
        public PID_Base baseObject;
        public EVEInfo mainComponent;
        public EVEParameter setpoint;
        public EVEParameter feedback;
        public EVEParameter destination;
        public string proportional;
        public string integral;
        public string derivative;

        private PIDLibrary.PID pid;
        private System.Timers.Timer computeTimer = new System.Timers.Timer(1000);
        private string lastOutput = null;

        public void configure()
        {
            if (setpoint == null || feedback == null || destination == null)
            {
                baseObject.EVEdebug("PID " + mainComponent.parameterName + ": setpoint, feedback or destination not found", null);
                return;
            }

            double pvMin = 0, pvMax = 100, outMin = 0, outMax = 100;
            if (setpoint is EVESlider)
            {
                pvMin = ((EVESlider)setpoint).min;
                pvMax = ((EVESlider)setpoint).max;
            }
            else if (feedback is EVESlider)
            {
                pvMin = ((EVESlider)feedback).min;
                pvMax = ((EVESlider)feedback).max;
            }
            if (destination is EVESlider)
            {
                outMin = ((EVESlider)destination).min;
                outMax = ((EVESlider)destination).max;
            }

            pid = new PIDLibrary.PID(gain(proportional), gain(integral), gain(derivative), pvMax, pvMin, outMax, outMin,
                readFeedback, readSetpoint, writeDestination);

            // Una nuova lettura o un nuovo setpoint ricalcolano subito l'uscita; il timer la
            // aggiorna ogni secondo.
            pid.Reset();
            setpoint.Change += input_Change;
            feedback.Change += input_Change;
            computeTimer.Elapsed += (s, e) => input_Change(null, null);
            computeTimer.Start();
            baseObject.EVEdebug("PID started: " + mainComponent.parameterName + " " + pid.ToString(), null);
        }

        private void input_Change(object sender, ComponentChangeEventArgs ca)
        {
            try
            {
                pid.Compute();
            }
            catch (ValueNotReady)
            {
                // setpoint or feedback not yet read from EVE: this step is skipped
            }
            catch (Exception ex)
            {
                baseObject.EVEdebug("PID " + mainComponent.parameterName + " error: " + ex.Message, null);
            }
        }

        private double readSetpoint()
        {
            return setpoint.getValueAsDouble();
        }

        private double readFeedback()
        {
            return feedback.getValueAsDouble();
        }

        private void writeDestination(double value)
        {
            // Only a changed output is written.
            string v = Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
            if (v == lastOutput) return;
            lastOutput = v;
            destination.updateValue((object)v);
        }

        private static double gain(string s)
        {
            double g;
            if (s == null || !double.TryParse(s.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out g))
                return 0;
            return g;
        }
    }
}
