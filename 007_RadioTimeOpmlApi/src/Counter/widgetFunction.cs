/*
 * Counts how many times a switch component turns on and how long it stays on, and keeps both
 * numbers in a SQLite components_stats row keyed by the main component uid and the switch uid.
 * configure must run first: it creates the row if needed, subscribes to the switch and the two
 * reset switches, loads the stored counter and seconds, and prepares a one-second timer. Turning
 * the switch on increments the stored counter and starts the timer, and each tick advances
 * last_readSeconds and pushes a formatted duration to the display components. Turning it off stops
 * the timer and writes the seconds back. Every database call in this class is wrapped by the
 * static recording mutex, which all instances share.
 */
#region Using directives
using System;
using System.Collections.Generic;
using GarvoTix;
using GarvoTix.Components;
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Net.Sockets;
using System.Security.Cryptography;

using System.Threading;
using System.Web;
using System.Security.Principal;

using Logic.Components.EVE;
using System.Threading.Tasks;
using SQLite;
using System.IO.Compression;
using System.Timers;
#endregion


namespace Counter
{
    /// <summary>
    /// Handlers run on the component event thread and on timer threads, so last_readSeconds can be
    /// touched from both.
    /// </summary>
    public class widgetFunction : IDisposable
    {
        public EVEInfo mainComponent;
        public EVESwitch component;
        public EVESwitchRelease resetNumberCounter;
        public EVEInfo numberCounter;
        public EVESwitchRelease resetTimeCounter;
        public EVEInfo timeCounter;
        public EVEInfo seconds;
        /// <summary>
        /// Composite format string that receives days, hours, minutes and seconds as arguments {0}
        /// to {3}.
        /// </summary>
        public string infoFormat;
        public int refreshTime = 0;
        /// <summary>
        /// Running total of on-time in seconds, carried across on/off cycles. It is loaded from the
        /// database, incremented once per tick and written back when the switch turns off.
        /// </summary>
        public double last_readSeconds = 0;
        System.Timers.Timer countTimer = new System.Timers.Timer();
        System.Timers.Timer refreshTimer = new System.Timers.Timer();
        public Counter_Plugin.Counter_Base baseObject;
        //-------------------- EVE database -------------
        public static Mutex recording = new Mutex();

        /// <summary>
        /// Releases only the two timers; the component event subscriptions made in configure stay
        /// attached.
        /// </summary>
        public void Dispose()
        {
            countTimer.Dispose();
            refreshTimer.Dispose();
        }


        /// <summary>
        /// Raised on a thread-pool thread once per second while countTimer runs. For example, at
        /// 3725 seconds the TimeSpan gives 0 days, 1 hour, 2 minutes, 5 seconds for infoFormat.
        /// </summary>
        private void countTimer_Elapsed(object sender, ElapsedEventArgs e)
        {

            last_readSeconds++;
            TimeSpan time = TimeSpan.FromSeconds(last_readSeconds);

            string str = String.Format(infoFormat, time.Days, time.Hours, time.Minutes, time.Seconds);

            if (timeCounter != null) timeCounter.updateValue(str);
            if (seconds != null) seconds.updateValue(last_readSeconds);

        }

        /// <summary>
        /// INSERT OR IGNORE leaves an existing row untouched when it conflicts with a table
        /// constraint, so stored totals survive a reconfigure.
        /// </summary>
        public void configure()
        {
            // insert the record id name if it does not exist  
            string t = "INSERT OR IGNORE INTO components_stats (mainComponentUid,uid,counter,timer) VALUES (?,?,0,0) ";
            // The mutex is held until the insert task completes, and finally releases it even if
            // Wait throws.
            recording.WaitOne();
            try { baseObject.db.ExecuteAsync(t, mainComponent.uid, component.uid).Wait(); }
            finally { recording.ReleaseMutex(); }

            component.Change += new GarvoTix.Component.ChangingHandler(component_Change);
            // Any exception while subscribing a reset switch, such as when it is null, is
            // swallowed so configure carries on without that reset.
            try
            {
                resetNumberCounter.Change += new GarvoTix.Component.ChangingHandler(s_resetNumberCounter_Change);
            }
            catch { }

            try
            {
                resetTimeCounter.Change += new GarvoTix.Component.ChangingHandler(resetTimeCounter_Change);
            }
            catch { }


            int counter = readCounterFromDB(component.uid);
            last_readSeconds = readTimerFromDB(component.uid);

            numberCounter.sendIfEqual = true;
            numberCounter.updateValue(counter.ToString());
            // This shows raw seconds rather than the infoFormat text until the first tick or the
            // next off event.
            if (timeCounter != null) timeCounter.updateValue(last_readSeconds.ToString());

            // refresh in interval
            countTimer.Interval = 1000;//1 second
            // The timer is only configured here; it stays stopped until component_Change sees
            // TRUE.
            countTimer.Elapsed += new ElapsedEventHandler(countTimer_Elapsed);


        }


        /// <summary>
        /// Returns the counter of the first row matching both uids, or 0 when no row exists.
        /// </summary>
        private int readCounterFromDB(string uid)
        {
            baseObject.EVEdebug("Read Counter from DB" + uid);

            //--------------------------------Query----------------------

            string t = "SELECT * FROM components_stats WHERE mainComponentUid=? and uid=? ORDER BY uid DESC LIMIT 1";
            recording.WaitOne();
            Task<List<recordData>> result = baseObject.db.QueryAsync<recordData>(t, mainComponent.uid, uid);
            recording.ReleaseMutex();
            result.Wait();

            List<recordData> r = result.Result;
            if (r.Count > 0)
            {
                return r[0].counter;
            }
            else
                return 0;

        }

        /// <summary>
        /// Same lookup as readCounterFromDB, but returns the stored timer seconds, or 0 when no row
        /// matches.
        /// </summary>
        Double readTimerFromDB(string uid)
        {
            baseObject.EVEdebug("Read Timer from DB" + uid);
            string t = "SELECT * FROM components_stats WHERE  mainComponentUid=? and  uid=? ORDER BY uid DESC LIMIT 1";
            recording.WaitOne();
            Task<List<recordData>> result = baseObject.db.QueryAsync<recordData>(t, mainComponent.uid, uid);
            recording.ReleaseMutex();
            result.Wait();

            List<recordData> r = result.Result;
            if (r.Count > 0)
            {
                return r[0].timer;
            }
            else
                return 0;
        }


        // Turn on Off counter process
        public void component_Change(object sender, ComponentChangeEventArgs ca)
        {
            baseObject.EVEdebug("Change ............." + ca.comp.value.ToString().ToUpper());

            // The comparison ignores case, so a boolean true or the text "true" turns counting on;
            // any other value takes the off branch.
            if (ca.comp.value.ToString().ToUpper() == "TRUE")
            {
                // increment 
                try
                {
                    baseObject.EVEdebug("Recording Counter " + ca.comp.uid);
                    countTimer.Stop();

                    // The increment is done in SQL, so the database value is authoritative. If no
                    // row matches, nothing changes and the read below returns 0.
                    String sql = "update components_stats set counter= counter + 1 where  mainComponentUid=? and uid=?";
                    recording.WaitOne();
                    try { baseObject.db.ExecuteAsync(sql, mainComponent.uid, ca.comp.uid).Wait(); }
                    finally { recording.ReleaseMutex(); }

                    baseObject.EVEdebug("Recording Counter Stop " + ca.comp.uid);

                    //read DB to see what is the counter
                    int counter = readCounterFromDB(component.uid);

                    if (numberCounter != null) numberCounter.updateValue(counter.ToString());

                    // start timer and increment every second
                    countTimer.Enabled = true;
                    countTimer.Interval = 1000;
                    // Removing a new delegate for the same target and method detaches an existing
                    // equal handler. This keeps exactly one countTimer_Elapsed subscription
                    // however many times the switch turns on.
                    countTimer.Elapsed -= new ElapsedEventHandler(countTimer_Elapsed);
                    countTimer.Elapsed += new ElapsedEventHandler(countTimer_Elapsed);
                    countTimer.Start();
                    baseObject.EVEdebug("Counter started" + ca.comp.uid);
                }
                catch (Exception exception)
                {
                    baseObject.EVEdebug(exception.Message);
                    baseObject.EVEdebug(exception.StackTrace);
                }


            }
            else            // Turn OFF counter
            {
                try
                {
                    countTimer.Stop();

                    // Update Timer value 
                    TimeSpan time = TimeSpan.FromSeconds(last_readSeconds);
                    baseObject.EVEdebug("Changing timer in  Counter " + ca.comp.uid);

                    string str = String.Format(infoFormat, time.Days, time.Hours, time.Minutes, time.Seconds);
                    if (timeCounter != null) timeCounter.updateValue(str);

                    // last_readSeconds is written but not zeroed, so the next on cycle keeps
                    // accumulating from this total.
                    String sql = "update components_stats set timer= ? where  mainComponentUid=? and uid=?";
                    recording.WaitOne();
                    try { baseObject.db.ExecuteAsync(sql, last_readSeconds, mainComponent.uid, ca.comp.uid).Wait(); }
                    finally { recording.ReleaseMutex(); }

                    // Re-reading the value replaces last_readSeconds with 0 if the row has
                    // disappeared.
                    last_readSeconds = readTimerFromDB(component.uid);
                    baseObject.EVEdebug("last=" + last_readSeconds);
                }
                catch (Exception exception)
                {
                    baseObject.EVEdebug(exception.Message);
                    baseObject.EVEdebug(exception.StackTrace);
                }
            }
        }

        /// <summary>
        /// Resets the stored on-time when the reset switch reports TRUE. The countTimer is not
        /// stopped, so a running count continues from the new value.
        /// </summary>
        public void resetTimeCounter_Change(object sender, ComponentChangeEventArgs ca)
        {
            if (ca.comp.value.ToString().ToUpper() == "TRUE")
            {
                baseObject.EVEdebug("resetTimeCounter_Change ");

                recording.WaitOne();
                // This insert supplies only uid and timer, and the update below matches on uid
                // alone. As a result, it zeroes the timer for that switch under every main
                // component.
                try { baseObject.db.ExecuteAsync("INSERT OR IGNORE INTO components_stats (uid,timer) VALUES (?,0)", component.uid).Wait(); }
                finally { recording.ReleaseMutex(); }

                recording.WaitOne();
                try { baseObject.db.ExecuteAsync("update components_stats set timer= 0 where uid=?", component.uid).Wait(); }
                finally { recording.ReleaseMutex(); }

                // read DB to get reset value
                double dbTimer = readTimerFromDB(component.uid);
                // Assigning the stored value makes the next tick continue from 0 rather than from
                // the old total.
                last_readSeconds = dbTimer;

                TimeSpan time = TimeSpan.FromSeconds(dbTimer);
                string str = String.Format(infoFormat, time.Days, time.Hours, time.Minutes, time.Seconds);

                if (timeCounter != null) timeCounter.updateValue(str);
                if (seconds != null) seconds.updateValue(last_readSeconds);

                baseObject.EVEdebug("Reset done" + component.uid);
            }


        }

        /// <summary>
        /// Zeroes the stored press count for every row with this switch uid when the reset switch
        /// reports TRUE.
        /// </summary>
        public void s_resetNumberCounter_Change(object sender, ComponentChangeEventArgs ca)
        {
            if (ca.comp.value.ToString().ToUpper() == "TRUE")
            {
                baseObject.EVEdebug("s_resetNumberCounter_Change " + component.uid);
                String sql = "INSERT OR IGNORE INTO components_stats (uid,counter) VALUES (?,0)";

                sql = "update components_stats set counter= 0 where uid=?";
                recording.WaitOne();
                try { baseObject.db.ExecuteAsync(sql, component.uid).Wait(); }
                finally { recording.ReleaseMutex(); }

                sql = "update components_stats set counter= 0 where uid=?";
                recording.WaitOne();
                try { baseObject.db.ExecuteAsync(sql, component.uid).Wait(); }
                finally { recording.ReleaseMutex(); }



                // read DB to get reset value
                int dbCount = readCounterFromDB(component.uid);
                // The display shows the value read back from the database rather than a literal 0.
                if (numberCounter != null) numberCounter.updateValue(dbCount.ToString());
                baseObject.EVEdebug("s_resetNumberCounter_Change end " + component.uid);
            }
        }



        //------------------------------  DB TABLE -------------------
        [Table("components_stats")]
        public class recordData
        {
            /// <summary>
            /// sqlite-net maps these properties to columns of the same name. timestamp and
            /// component are neither set nor read in this class.
            /// </summary>
            public string mainComponentUid { get; set; }
            public string uid { get; set; }
            public DateTime timestamp { get; set; }
            public string component { get; set; }
            public double timer { get; set; }
            public int counter { get; set; }
        }
    }
}
