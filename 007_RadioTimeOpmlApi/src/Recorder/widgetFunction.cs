using GarvoTix;
using Logic.Components.EVE;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Timers;

namespace Recorder
{
    /// <summary>
    /// Records one parameter (componentToRecord) into its own table of the Recorder database, named
    /// after the parameter's uid, with one row (date, val_double) per sample. A sample is taken when
    /// componentEvent changes, on every change of the recorded parameter (everyChange, filtered by
    /// percentChange/absoluteChange) and every "every" seconds. The rows go through
    /// Recorder_Base.insertQueue; the read methods turn them into statistics for charts and reports.
    /// </summary>
    public class widgetFunction
    {
        public Recorder_Plugin.Recorder_Base baseObject;
        public EVEInfo mainComponent;
        public EVEParameter componentToRecord;
        public EVEParameter componentEvent;

        /// <summary>Seconds between timed samples; empty, "None" or 0 take none.</summary>
        public string every;
        public bool everyChange = false;
        /// <summary>Smallest change, in percent of the last sample, that a change sample needs; -1 = not used.</summary>
        public double percentChange = -1;
        /// <summary>Smallest absolute change that a change sample needs; -1 = not used.</summary>
        public double absoluteChange = -1;
        /// <summary>"Measure Value" or "Incremental" (a counter).</summary>
        public string dataType = "Measure Value";

        public delegate void RecordingHandler(object sender, ComponentChangeEventArgs ca);
        /// <summary>Raised after each sample has been queued for writing.</summary>
        public event RecordingHandler Record;

        /// <summary>One sample. uid names the table it goes to.</summary>
        public class record
        {
            public string uid { get; set; }
            public DateTime date { get; set; }
            public double val_double { get; set; }
        }

        /// <summary>
        /// One entry of the statistics: date is the start of its period, value (and val_double)
        /// the last sample before that start (0 when there is none), diff the rise of the value
        /// within the period (for switches: hours on), average/min/max over the period's samples.
        /// </summary>
        public class periodValue
        {
            public DateTime date;
            public double value;
            public double val_double;
            public double diff;
            public double average;
            public double min;
            public double max;
        }

        private Timer everyTimer;
        private double lastRecorded = double.NaN;

        public void configure()
        {
            baseObject.db.ExecuteAsync("create table if not exists '" + componentToRecord.uid + "' (date DATETIME, val_double DOUBLE)").Wait();

            // A widget may be configured more than once: the handlers are attached only once.
            if (componentEvent != null)
            {
                componentEvent.Change -= componentEvent_Change;
                componentEvent.Change += componentEvent_Change;
            }
            if (everyChange && componentEvent != componentToRecord)
            {
                componentToRecord.Change -= componentToRecord_Change;
                componentToRecord.Change += componentToRecord_Change;
            }

            int seconds;
            if (everyTimer == null && int.TryParse(every, out seconds) && seconds > 0)
            {
                everyTimer = new Timer(seconds * 1000.0);
                everyTimer.Elapsed += (s, e) => recordValue(false);
                everyTimer.Start();
            }
        }

        private void componentEvent_Change(object sender, ComponentChangeEventArgs ca)
        {
            // A parameter that is its own event records its changes, filtered like everyChange.
            recordValue(componentEvent == componentToRecord);
        }

        private void componentToRecord_Change(object sender, ComponentChangeEventArgs ca)
        {
            recordValue(true);
        }

        private void recordValue(bool onChange)
        {
            double v;
            try
            {
                v = componentToRecord.getValueAsDouble();
            }
            catch (ValueNotReady)
            {
                return;
            }
            if (onChange && !changedEnough(v)) return;
            lastRecorded = v;

            baseObject.insertQueue.Enqueue(new record { uid = componentToRecord.uid, date = DateTime.Now, val_double = v });

            if (Record != null)
                Record(this, new ComponentChangeEventArgs(true, "record", componentToRecord, componentToRecord.lastChangeMessage));
        }

        private bool changedEnough(double v)
        {
            if (double.IsNaN(lastRecorded) || (percentChange < 0 && absoluteChange < 0)) return true;
            double change = Math.Abs(v - lastRecorded);
            if (absoluteChange >= 0 && change >= absoluteChange) return true;
            if (percentChange >= 0 && (lastRecorded == 0 ? change > 0 : change * 100 / Math.Abs(lastRecorded) >= percentChange)) return true;
            return false;
        }

        /// <summary>The text form the recorder's queries compare dates in.</summary>
        public static string DateTimeSQLite(DateTime d)
        {
            return d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        #region reads

        /// <summary>
        /// The samples of the day of d, as entries with date and value. "Counter" puts the last
        /// sample before the day first, as the starting value of the day.
        /// </summary>
        public List<object> readOneDayFromDate(DateTime d, string kind)
        {
            DateTime from = d.Date;
            List<object> result = new List<object>();
            if (kind == "Counter")
            {
                record before = lastBefore(from);
                if (before != null) result.Add(new periodValue { date = before.date, value = before.val_double, val_double = before.val_double });
            }
            foreach (record r in rowsBetween(from, from.AddDays(1)))
                result.Add(new periodValue { date = r.date, value = r.val_double, val_double = r.val_double, average = r.val_double, min = r.val_double, max = r.val_double });
            return result;
        }

        /// <summary>The 24 hours of the day of d.</summary>
        public List<object> readOneDayFromDate24Counter(DateTime d)
        {
            return periods(d.Date, d.Date.AddDays(1), t => t.AddHours(1), false);
        }

        // Week, month and year reads give one entry per day (or month) and one more for the end
        // of the span, so that consecutive values give the rise of every period.
        public List<object> readOneWeekFromDateSensor(DateTime d)
        {
            return periods(d.Date, d.Date.AddDays(7), t => t.AddDays(1), true);
        }

        public List<object> readOneWeekFromDateCounter(DateTime d)
        {
            return periods(d.Date, d.Date.AddDays(7), t => t.AddDays(1), true);
        }

        public List<object> readOneMonthFromDateSensor(DateTime d)
        {
            DateTime from = new DateTime(d.Year, d.Month, 1);
            return periods(from, from.AddMonths(1), t => t.AddDays(1), true);
        }

        public List<object> readOneMonthFromDateCounter(DateTime d)
        {
            DateTime from = new DateTime(d.Year, d.Month, 1);
            return periods(from, from.AddMonths(1), t => t.AddDays(1), true);
        }

        public List<object> readOneYearFromDateSensor(DateTime d)
        {
            DateTime from = new DateTime(d.Year, 1, 1);
            return periods(from, from.AddYears(1), t => t.AddMonths(1), true);
        }

        public List<object> readOneYearFromDateCounter(DateTime d)
        {
            DateTime from = new DateTime(d.Year, 1, 1);
            return periods(from, from.AddYears(1), t => t.AddMonths(1), true);
        }

        public List<object> readCounterBetweenTwoDatesResultInHours(DateTime from, DateTime to)
        {
            return periods(from, to, t => t.AddHours(1), false);
        }

        public List<object> readCounterBetweenTwoDatesResultInDays(DateTime from, DateTime to)
        {
            return periods(from, to, t => t.AddDays(1), false);
        }

        /// <summary>Per day, the hours the recorded value was not 0 (diff).</summary>
        public List<object> readSwitchBetweenTwoDatesResultInDaysWithOnTime(DateTime from, DateTime to)
        {
            return onTime(from, to, t => t.AddDays(1));
        }

        /// <summary>Per month, the hours the recorded value was not 0 (diff).</summary>
        public List<object> readSwitchBetweenTwoDatesResultInMonthsWithOnTime(DateTime from, DateTime to)
        {
            return onTime(from, to, t => t.AddMonths(1));
        }

        /// <summary>
        /// The first sample of the month of d; without one, the last sample before the month; 0
        /// when nothing is recorded.
        /// </summary>
        public double readFirstCounterValueOfTheMonth(DateTime d)
        {
            DateTime from = new DateTime(d.Year, d.Month, 1);
            string sql = "SELECT * from '" + componentToRecord.uid + "' WHERE strftime('%s', date) >= strftime('%s', ?) AND strftime('%s', date) < strftime('%s', ?) order by date asc limit 1";
            List<record> first = baseObject.db.QueryAsync<record>(sql, DateTimeSQLite(from), DateTimeSQLite(from.AddMonths(1))).Result;
            if (first.Count > 0) return first[0].val_double;
            record before = lastBefore(from);
            return before != null ? before.val_double : 0;
        }

        /// <summary>Samples with from &lt;= date &lt; to, oldest first.</summary>
        private List<record> rowsBetween(DateTime from, DateTime to)
        {
            string sql = "SELECT * from '" + componentToRecord.uid + "' WHERE strftime('%s', date) >= strftime('%s', ?) AND strftime('%s', date) < strftime('%s', ?) order by date asc";
            return baseObject.db.QueryAsync<record>(sql, DateTimeSQLite(from), DateTimeSQLite(to)).Result;
        }

        private @record lastBefore(DateTime d)
        {
            string sql = "SELECT * from '" + componentToRecord.uid + "' WHERE strftime('%s', date) < strftime('%s', ?) order by date desc limit 1";
            return baseObject.db.QueryAsync<record>(sql, DateTimeSQLite(d)).Result.FirstOrDefault();
        }

        /// <summary>
        /// One periodValue per period from "from" to "to" (each period ends where step puts its
        /// start); withEnd adds one entry at "to" holding the last value.
        /// </summary>
        private List<object> periods(DateTime from, DateTime to, Func<DateTime, DateTime> step, bool withEnd)
        {
            List<record> data = rowsBetween(from, to);
            record before = lastBefore(from);
            double atStart = before != null ? before.val_double : 0;
            List<object> result = new List<object>();
            int k = 0;
            for (DateTime start = from; start < to; start = step(start))
            {
                DateTime end = step(start) < to ? step(start) : to;
                List<double> values = new List<double>();
                while (k < data.Count && data[k].date < end)
                {
                    values.Add(data[k].val_double);
                    k++;
                }
                periodValue p = new periodValue { date = start, value = atStart, val_double = atStart };
                double atEnd = values.Count > 0 ? values[values.Count - 1] : atStart;
                if (values.Count > 0)
                {
                    p.min = values.Min();
                    p.max = values.Max();
                    p.average = values.Average();
                }
                // Without a value before the period, the rise counts from its first sample.
                p.diff = atEnd - (atStart != 0 || values.Count == 0 ? atStart : values[0]);
                result.Add(p);
                atStart = atEnd;
            }
            if (withEnd) result.Add(new periodValue { date = to, value = atStart, val_double = atStart });
            return result;
        }

        private List<object> onTime(DateTime from, DateTime to, Func<DateTime, DateTime> step)
        {
            List<record> data = rowsBetween(from, to);
            record before = lastBefore(from);
            bool on = before != null && before.val_double != 0;
            List<object> result = new List<object>();
            int k = 0;
            for (DateTime start = from; start < to; start = step(start))
            {
                DateTime end = step(start) < to ? step(start) : to;
                DateTime since = start;
                double seconds = 0;
                while (k < data.Count && data[k].date < end)
                {
                    if (on) seconds += (data[k].date - since).TotalSeconds;
                    since = data[k].date;
                    on = data[k].val_double != 0;
                    k++;
                }
                // A state that lasts to the end of the period counts only up to now.
                DateTime until = end < DateTime.Now ? end : DateTime.Now;
                if (on && until > since) seconds += (until - since).TotalSeconds;
                result.Add(new periodValue { date = start, diff = seconds / 3600 });
            }
            return result;
        }

        #endregion
    }
}
