namespace jalrovex.booked
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// One slot of a schedule's day layout (an item of the "periods" arrays of GET /Schedules/{id}).
    /// Dates stay DateTime.MinValue when missing or unreadable.
    /// </summary>
    public class msBookedSchedulePeriod
    {
        private DateTime _start = DateTime.MinValue;
        public DateTime Start { get { return _start; } }

        private DateTime _end = DateTime.MinValue;
        public DateTime End { get { return _end; } }

        private string _label = string.Empty;
        public string Label { get { return _label; } }

        private bool _isReservable = false;
        public bool IsReservable { get { return _isReservable; } }

        public msBookedSchedulePeriod(Dictionary<string, object> json)
        {
            Parse(json);
        }

        private void Parse(Dictionary<string, object> json)
        {
            if (json != null)
            {
                try
                {
                    if (json.ContainsKey("start") && json["start"] != null)
                    {
                        DateTime.TryParse(json["start"].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out _start);
                    }

                    if (json.ContainsKey("end") && json["end"] != null)
                    {
                        DateTime.TryParse(json["end"].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out _end);
                    }

                    if (json.ContainsKey("label") && json["label"] != null)
                    {
                        _label = json["label"].ToString();
                    }

                    if (json.ContainsKey("isReservable") && json["isReservable"] != null)
                    {
                        _isReservable = msUtility.TryParseBool(json["isReservable"].ToString());
                    }
                }
                catch (Exception e)
                {
                    if (msUtility.debugMode)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
        }
    }
}
