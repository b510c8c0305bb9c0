/*
 * Turns value changes on an EVE parameter into a plain .NET event: EVEComponentTrigger subscribes
 * to the parameter's Change event and, when the new value meets a flagged condition, calls
 * Activate, which raises EventDetected through OnDetected. Action holds its own Trigger and
 * subscribes to that event.
 */
using System;
using Logic.Components.EVE;
using GarvoTix;


namespace EVE.Actions
{
    public class Action
    {
        private Trigger trigger = new Trigger();

        public Action()
        {
            trigger.EventDetected += new EventHandler(Trigger_EventDetected);
        }

        void Trigger_EventDetected(object sender, EventArgs e)
        {
        }
    }

    public class Actions
    { 

    }

    public class Trigger
    {
        public event EventHandler EventDetected;

        [Flags]
        public enum eCondition { EQUAL = 0x0001, CONTAINS = 0x0002, GREATER = 0x0004, LOWER = 0x0008 };

        public Trigger()
        { }

        public void Activate()
        {
            EventArgs e = new EventArgs();
            OnDetected(e);
        }

        protected virtual void OnDetected(EventArgs e)
        {
            // Copying the delegate first means a subscriber that detaches between the null check
            // and the call cannot cause a call on null.
            EventHandler handler = EventDetected;
            if (handler != null)
                handler(this, e);
        }
    }

    public class EVEComponentTrigger : Trigger
    {
        private EVEParameter _component = null;
        private eCondition _condition;
        private string _value;

        public EVEComponentTrigger(EVEParameter component, eCondition condition, string value)
        {
            // A null component leaves the trigger unsubscribed, so value changes never fire it.
            if (component != null)
            {
                _component = component;
                _condition = condition;
                _value = value;
                _component.Change += new GarvoTix.Component.ChangingHandler(_component_Change);
            }
        }

        /// <summary>
        /// Fires on a change whose value meets one of the flagged conditions: text is compared
        /// ignoring case, and a number is compared as a number.
        /// </summary>
        void _component_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            double n;
            // If the stored value does not parse as a number, GREATER and LOWER never match and
            // EQUAL compares text instead.
            bool number = double.TryParse(_value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n);
            string v = _component.getValueAsString().ToUpper();
            if ((_condition.HasFlag(eCondition.EQUAL) && (number ? _component.getValueAsDouble() == n : v == _value.ToUpper()))
                || (_condition.HasFlag(eCondition.CONTAINS) && v.Contains(_value.ToUpper()))
                || (_condition.HasFlag(eCondition.GREATER) && number && _component.getValueAsDouble() > n)
                || (_condition.HasFlag(eCondition.LOWER) && number && _component.getValueAsDouble() < n))
                Activate();
        }
    }
}
