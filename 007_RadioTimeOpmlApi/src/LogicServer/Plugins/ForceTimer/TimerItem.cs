using System;
using Logic.Components.EVE;
using GarvoTix;

namespace LogicServer.Plugins.ForceTimer
{
    /// <summary>
    /// One timed override: from _start it applies _value to the component and registers a
    /// validator, and at _stop it unregisters the validator.
    /// </summary>
    public class TimerItem
    {
        public string _componentUID;
        public string _value;
        public DateTime _start;
        public DateTime _stop;
        public EVEParameter _component;
        public Component.validateChange validate;

        public TimerItem(EVEParameter p, DateTime start,DateTime stop ,string value)
        {
            
            // The validator is static, so the delegate of the item built at the end equals the one
            // added at the start (each minute tick builds new items) and is removed.
            validate = validateTimerChange;

            this._component = p;
            this._value = value;
            this._start = start;
            this._stop = stop;
           
        }

        public Boolean getEventToActivate()
        {
            return (false);
        }


        /// <summary>
        /// function checks if the component should be activated or fired 
        /// </summary>
        public void checkTimerOperation()
        {
            // Fires on the tick that falls within the 60 s before the start (or the stop).
            TimeSpan t = _start-DateTime.Now;
            if ((t <= TimeSpan.FromSeconds(60)) && (t.TotalSeconds >= 0))
            {
                _component.updateValue(_value);
                // Called on every check that falls in the window, so repeated checks within the
                // minute add the validator again.
                _component.validateChangeAdd(validate);
            }

            t = _stop - DateTime.Now;
            if ((t <= TimeSpan.FromSeconds(60)) &&(t.TotalSeconds>=0))
            {
                _component.validateChangeRemove(validate);
            }
        }

        /// <summary>
        /// Always returns false for every proposed change while it is registered.
        /// </summary>
        private static bool validateTimerChange(Component c, ref object value)
        {
            return (false);
        }

    }
}
