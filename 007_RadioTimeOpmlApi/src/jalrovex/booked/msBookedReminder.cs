/*
 * Holds a reminder as a count paired with an interval type, both fixed at construction and
 * read-only afterwards, and writes them out as a small JSON object.
 */
using System;

namespace jalrovex.booked
{
    public class msBookedReminder
    {
        private Int32 _value = -1;
        private EmsReminderIntervalType _interval = EmsReminderIntervalType.unknown;

        public msBookedReminder(Int32 value, EmsReminderIntervalType interval)
        {
            _value = value;
            _interval = interval;
        }

        public Int32 Value { get { return _value; } }
        public EmsReminderIntervalType Interval { get { return _interval; } }

        /// <summary>
        /// returns properties as a JSON string
        /// </summary>        
        /// <returns>msBookedReminder instance in JSON notation</returns>
        public override string ToString()
        {
            // The value is written as a bare number and the enum by name inside quotes, so 15 with
            // unknown gives {"value":15,"interval":"unknown"}.
            return "{\"value\":" + _value + ",\"interval\":\"" + _interval + "\"}";
        }
    }
}
