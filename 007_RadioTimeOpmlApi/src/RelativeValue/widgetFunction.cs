/*
 * Tracks how much a source parameter changed over the last completed year, month, week, day and
 * custom interval, and publishes each difference to an optional output parameter. configure makes
 * sure a components_info row exists for the owning component, loads it as the baseline readings,
 * pushes the current differences and starts a one-second timer. Each tick compares the time with
 * the previous tick. When a period boundary is crossed, it takes source minus baseline as that
 * period's difference, stores the reading as the new baseline, writes all baselines back and
 * republishes. Database calls are issued under one static mutex shared by all instances.
 */
using System;


using System.Threading;


using GarvoTix;

using Logic.Components.EVE;
using Mono.Data.Sqlite;
using System.Globalization;

namespace RelativeValue
{
    public class widgetFunction : IDisposable
    {
        public EVEInfo mainComponent;
        public EVEParameter sorgente;
        public EVEParameter year;
        public EVEParameter week;
        public EVEParameter month;
        public EVEParameter day;
        public EVEParameter customizedcounting;
        /// <summary>
        /// Length of the custom period in seconds, as text. configure parses it into
        /// intcustominterval, and text that fails to parse leaves 0, which turns the custom period
        /// off.
        /// </summary>
        public String custominterval;
        public int intcustominterval;
        /// <summary>
        /// Only the text "true", in any letter case, makes configure refresh the outputs on every
        /// source change.
        /// </summary>
        public string updateonchange;


        public RelativeValue_Plugin.RelativeValue_Base baseObject;
        /// <summary>
        /// Baseline readings from the database. Each period's difference is the source value at the
        /// boundary minus this baseline.
        /// </summary>
        recordData lastrecord;
        public void Dispose()
        {
        
        }
        /// <summary>
        /// One row per main component uid, holding the source reading taken at the start of each
        /// period.
        /// </summary>
        [SQLite.Table("components_info")]
        public class recordData
        {

            [SQLite.Column("mainComponentUid"), SQLite.PrimaryKey]
            public string mainComponentUid { get; set; }
            public double year { get; set; }
            public double month { get; set; }
            public double week { get; set; }
            public double day { get; set; }
            public double custom { get; set; }

        }


         /// <summary>
         /// Differences of the last completed periods. Each stays 0 until the timer first crosses
         /// that period's boundary, and none of them is written to the database.
         /// </summary>
         double diff_year = 0;
         double diff_month = 0;
         double diff_week = 0;
         double diff_day = 0;
         double diff_custom = 0;


        /// <summary>
        /// Static, so every instance in the process shares this one lock around database calls.
        /// </summary>
        public static System.Threading.Mutex recording = new System.Threading.Mutex();
        System.Timers.Timer everySecond = new System.Timers.Timer();
        DateTime lastTick = DateTime.Now;

        public  void configure()
        {
            int.TryParse(custominterval, out intcustominterval);
            // INSERT OR IGNORE creates a zeroed row on first use and leaves an existing row, with
            // its saved baselines, untouched.
            string sQuery = "INSERT OR IGNORE INTO components_info (mainComponentUid,year, month, week,day, custom) VALUES (?,0,0,0,0,0)";

            recording.WaitOne();
            try
            {
                var query = this.baseObject.db.ExecuteAsync(sQuery, mainComponent.uid);
                query.Wait();
            }
            finally
            {
                recording.ReleaseMutex();
            }

            
            // Without this subscription, the outputs change only when a timer boundary triggers
            // updateComponents.
            if (updateonchange.ToLower() == "true") sorgente.Change += Sorgente_Change;
            lastrecord = readValuesFromDB(mainComponent.uid);
            if(year!=null) year.sendIfEqual = true;
            if(month!=null) month.sendIfEqual = true;
            if(week!=null) week.sendIfEqual = true;
            if(day!=null) day.sendIfEqual = true;
            if(customizedcounting!=null) customizedcounting.sendIfEqual = true;
            updateComponents();

            // The timer starts only after the baseline record is loaded, so the first tick already
            // has values to compare against.
            everySecond.Interval = 1000;
            everySecond.Elapsed += EverySecond_Elapsed;
            lastTick = DateTime.Now;
            everySecond.Start();
        }

        private void Sorgente_Change(object sender, ComponentChangeEventArgs ca)
        {
            updateComponents();
        }

        void updateComponents()
        {
            // Exceptions are swallowed, so outputs already updated before a failure keep their new
            // values and the rest stay as they were.
            try
            {
                // A zero baseline is treated as no reading yet and seeded with the current source
                // value. These seeded values stay in memory until the next boundary writes them to
                // the database.
                if (lastrecord.year == 0) lastrecord.year = sorgente.getValueAsDouble();
                if (lastrecord.month == 0) lastrecord.month = sorgente.getValueAsDouble();
                if (lastrecord.week == 0) lastrecord.week = sorgente.getValueAsDouble();
                if (lastrecord.day == 0) lastrecord.day = sorgente.getValueAsDouble();
                if (lastrecord.custom == 0) lastrecord.custom = sorgente.getValueAsDouble();

                double n = sorgente.getValueAsDouble();

                // Outputs show the stored differences, not a live running total. For example, with
                // a day baseline of 100 and the source now at 130, the day output still shows the
                // last completed day's difference until the next midnight.
                if (year != null) year.updateValue(diff_year);
                if (month != null) month.updateValue(diff_month);
                if (day != null) day.updateValue(diff_day);
                if (week != null) week.updateValue(diff_week);
                if (customizedcounting != null) customizedcounting.updateValue(diff_custom);
                
            }
            catch (Exception e) { }
        }

        private void EverySecond_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try {
                // lastTick is replaced before any checks, so each tick compares against the
                // previous tick's time and a boundary is acted on once.
                DateTime t = DateTime.Now;
                DateTime prev = lastTick;
                lastTick = t;
                bool isToBeUpdated = false;

                if (customizedcounting != null)
                {
                    int intNowInterval = (int)t.TimeOfDay.TotalSeconds;
                    if (intcustominterval != 0)
                    {
                        // Integer division buckets the seconds since midnight. With
                        // intcustominterval 900, ticks at 899 and 900 seconds fall in buckets 0
                        // and 1, so each new quarter hour triggers. The date check makes intervals
                        // longer than a day trigger at midnight, where both buckets would
                        // otherwise be 0.
                        if (intNowInterval / intcustominterval != (int)prev.TimeOfDay.TotalSeconds / intcustominterval || t.Date != prev.Date)
                        {
                            double nowvalue = sorgente.getValueAsDouble();
                            diff_custom = nowvalue - lastrecord.custom;
                            lastrecord.custom = nowvalue;
                            isToBeUpdated = true;
                        }
                    }
                }

                if (t.Date != prev.Date)
                {
                    // The day, month, year and week periods roll only on a tick where the date has
                    // changed since the previous tick and the new time is in hour 0.
                    if (t.Hour == 0)
                    {
                        double nowvalue = sorgente.getValueAsDouble();
                        diff_day = nowvalue - lastrecord.day;
                        lastrecord.day = nowvalue;
                        isToBeUpdated = true;

                        // Month rolls on the 1st, and year also rolls on 1 January. Both are
                        // nested inside the day roll, so they share its midnight tick.
                        if (t.Day == 1)
                        {
                            double nowvalue2 = sorgente.getValueAsDouble();
                            diff_month = nowvalue2 - lastrecord.month;
                            lastrecord.month = nowvalue2;
                            isToBeUpdated = true;

                            if (t.Month == 1)
                            {
                                double nowvalue3 = sorgente.getValueAsDouble();
                                diff_year = nowvalue3 - lastrecord.year;
                                lastrecord.year = nowvalue3;
                                isToBeUpdated = true;
                            }
                        }

                        // DayOfWeek converts to 1 for Monday, so a week runs from Monday to
                        // Sunday.
                        if (Convert.ToInt16(t.DayOfWeek) == 1)
                        {
                            double nowvalue4 = sorgente.getValueAsDouble();
                            diff_week = nowvalue4 - lastrecord.week;
                            lastrecord.week = nowvalue4;
                            isToBeUpdated = true;
                        }
                    }
                }
                
                // All baselines are written in one update per tick, then the outputs refresh with
                // the new differences.
                if (isToBeUpdated)
                {
                    updateData();
                    updateComponents();
                }
            }
            catch (Exception ce) { }

        }

        recordData readValuesFromDB(string uid)
        {
            baseObject.EVEdebug("Read Relative Value from DB"+uid,null);
            string sQuery = "SELECT * FROM components_info WHERE mainComponentUid=?";

            recording.WaitOne();
            var query = this.baseObject.db.QueryAsync<recordData>(sQuery, mainComponent.uid);
            recording.ReleaseMutex();
            query.Wait();
            var res = query.Result;

            // Returns the first matching row, or null when the uid has no row.
            if (res.Count > 0) return res[0];
            else return null;
        }

        void updateData()
        {
            // The invariant culture makes decimals use a point in the SQL text whatever the
            // machine locale. Only the uid is bound as a parameter.
            string sqldel = "update components_info set year=" + lastrecord.year.ToString(CultureInfo.InvariantCulture);
            sqldel += ",month=" + lastrecord.month.ToString(CultureInfo.InvariantCulture);
            sqldel += " , week=" + lastrecord.week.ToString(CultureInfo.InvariantCulture);
            sqldel += " , day=" + lastrecord.day.ToString(CultureInfo.InvariantCulture);
            sqldel += " , custom=" + lastrecord.custom.ToString(CultureInfo.InvariantCulture);
            sqldel += " where  mainComponentUid=?";

            recording.WaitOne();
            try
            {
                var query = this.baseObject.db.ExecuteAsync(sqldel, mainComponent.uid);
                query.Wait();
            }
            finally
            {
                recording.ReleaseMutex();
            }
            baseObject.EVEdebug("Recording Relative Value " + mainComponent.uid,null);
        }

    }
}
