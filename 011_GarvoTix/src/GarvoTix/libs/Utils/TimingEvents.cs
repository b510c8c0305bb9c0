/*
 * Turns the clock into SecondChanged, MinuteChanged, HourChanged, DayChanged, MonthChanged and
 * YearChanged events, each raised with a null sender and a LogicTimerEvent that carries the
 * moment. init starts a background thread that checks local time every 500 ms and compares each
 * field with the last value it saw. init also builds a one-second timer whose Elapsed handler
 * works on UTC time cut to whole seconds and moves a stored previousTimer forward one second at a
 * time, so skipped seconds still get their minute-and-up checks. The units are nested: each larger
 * event fires only when the next smaller unit has just rolled over to its first value. Stop ends
 * the thread loop and disposes the timer, so init must run before Stop.
 */
using System;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace GarvoTix.libs.Utils
{
    public static class TimingEvents
    {
        static TimingEvents()
        {
            generator_thread_exit = false;
        }

        /// <summary>
        /// Created by init; Stop calls Stop and Dispose on it, so Stop would throw if init had not
        /// run.
        /// </summary>
        private static Timer timer;
        /// <summary>
        /// The last whole second Timer_Elapsed has handled, and where its catch-up loop starts.
        /// </summary>
        private static DateTime previousTimer;
        /// <summary>
        /// Read by the generator loop at the top of each pass; Stop sets it to make the loop end.
        /// </summary>
        private static bool generator_thread_exit = false;

        public class LogicTimerEvent : EventArgs
        {
            /// <summary>
            /// From the generator thread this is the full local Now. From Timer_Elapsed it is the
            /// UTC second cut to whole seconds for SecondChanged, and the second being walked for
            /// the larger events.
            /// </summary>
            public DateTime Time { get; set; }
        }

        public static void init()
        {
            timer = new Timer();
            timer.Interval = 1000;
            timer.Elapsed += Timer_Elapsed;
            previousTimer = DateTime.Now;
            // Integer division drops the part below one second, for example 12:00:05.730 becomes
            // 12:00:05.000, so later differences count whole seconds.
            previousTimer = new DateTime(previousTimer.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond);

            generator_thread_exit = false;
            Thread generatorThread = new Thread(new ThreadStart(generator_thread));
            generatorThread.Name = "gen00";
            // As a background thread it does not keep the process alive on shutdown.
            generatorThread.IsBackground = true;
            generatorThread.Start();
        }

        private static void generator_thread()
        {
            Console.WriteLine("Timer events started");
            // Starting at -1 makes the first pass raise SecondChanged and MinuteChanged at once.
            int prevYear = -1;
            int prevMonth = -1;
            int prevDay = -1;
            int prevHour = -1;
            int prevMinute = -1;
            int prevSecond = -1;

            while (!generator_thread_exit)
            {
                try
                {
                    DateTime now = DateTime.Now;
                    LogicTimerEvent et = new LogicTimerEvent();
                    et.Time = now;
                    // Each unit has its own try so that a throw from one event's handlers does not
                    // stop the next event or the loop. A throw stops the remaining subscribers of
                    // that same event.
                    if (prevSecond != now.Second)
                    {
                        prevSecond = now.Second;
                        try
                        {
                            OnSecondChanged(et);
                        }
                        catch (Exception ee)
                        {
                        }
                    }

                    if (prevMinute != now.Minute)
                    {
                        prevMinute = now.Minute;
                        try
                        {
                            OnMinuteChanged(et);
                        }
                        catch (Exception ee)
                        {
                        }
                        // HourChanged is raised only on the pass where the minute has just changed
                        // to 0. Example: if the thread starts at 10:00:30, prevMinute is -1, so
                        // the first pass raises MinuteChanged and HourChanged together.
                        if (prevMinute == 0)
                        {
                            prevHour = now.Hour;
                            try
                            {
                                OnHourChanged(et);
                            }
                            catch (Exception ee)
                            {
                            }
                            if (prevHour == 0)
                            {
                                prevDay = now.Day;
                                try
                                {
                                    OnDayChanged(et);
                                }
                                catch (Exception ee)
                                {
                                }
                                // Day, month and year are nested the same way: the month test
                                // needs day 1 at the start of hour 0, and the year test needs
                                // month 1 as well.
                                if (prevDay == 1)
                                {
                                    prevMonth = now.Month;
                                    try
                                    {
                                        OnMonthChanged(et);
                                    }
                                    catch (Exception ee)
                                    {
                                    }
                                    if (prevMonth == 1)
                                    {
                                        prevYear = now.Year;
                                        try
                                        {
                                            OnYearChanged(et);
                                        }
                                        catch (Exception ee)
                                        {
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ee)
                {
                    Console.WriteLine("Timing Events problem: " + ee.Message);
                    Console.WriteLine(ee.StackTrace);
                }

                // Sleeping 500 ms means each second value is normally seen at least once per
                // second.
                Thread.Sleep(500);
            }

            Console.WriteLine("Timer events stopped");
        }

        private static void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Stopping the timer here and starting it again in finally keeps two handler runs
                // from overlapping while the catch-up loop sleeps.
                timer.Stop();
                DateTime now = DateTime.UtcNow;
                DateTime norm = new DateTime(now.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond);
                LogicTimerEvent et = new LogicTimerEvent();
                et.Time = norm;
                try
                {
                    OnSecondChanged(et);
                }
                catch (Exception ee)
                {
                }

                // Example: previousTimer 10:59:58 and norm 11:00:01 give 3 seconds, so the loop
                // checks 58, 59 and 00. At 11:00:00 the second and minute are both 0, so
                // MinuteChanged and HourChanged are raised with that time, and previousTimer ends
                // at 11:00:01.
                TimeSpan diff = norm - previousTimer;
                double seconds= diff.TotalSeconds;
                do
                {
                    // A backward clock jump or a gap of more than 20 seconds skips the catch-up.
                    // previousTimer is reset to now, which is not cut to whole seconds, so later
                    // differences can have fractions.
                    if (seconds < 0)
                    {
                        Console.WriteLine("Secondo cambiato in negativo " + seconds);
                        previousTimer = now;

                        timer.Start();
                        return;
                    }
                    if (seconds > 20)
                    {
                        Console.WriteLine("Secondo cambiato in positivo eccessivamente" + seconds);
                        previousTimer = now;

                        timer.Start();
                        return;
                    }
                    LogicTimerEvent et2 = new LogicTimerEvent();
                    et2.Time = previousTimer;
                    if (seconds > 1)
                    {
                        Console.WriteLine("[TimingEvents] Seconds: " + seconds);
                    }
                    if (seconds >= 0)
                    {
                        // The checked moment is previousTimer before it moves forward, so the
                        // larger events carry the exact boundary second, not the current time.
                        if (previousTimer.Second == 0)
                        {

                            try
                            {
                                OnMinuteChanged(et2);
                            }
                            catch (Exception ee)
                            {
                            }
                            if (previousTimer.Minute == 0)
                            {
                                try
                                {
                                    OnHourChanged(et2);
                                }
                                catch (Exception ee)
                                {
                                }
                                if (previousTimer.Hour == 0)
                                {

                                    try
                                    {
                                        OnDayChanged(et2);
                                    }
                                    catch (Exception ee)
                                    {
                                    }
                                    if (previousTimer.Day == 1)
                                    {

                                        try
                                        {
                                            OnMonthChanged(et2);
                                        }
                                        catch (Exception ee)
                                        {
                                        }
                                        if (previousTimer.Month == 1)
                                        {

                                            // This call has no try of its own, so a throw from
                                            // YearChanged handlers goes to the outer catch and is
                                            // logged.
                                            OnYearChanged(et2);

                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The do-while runs the body at least once. With a difference of 0,
                    // previousTimer still moves one second past norm and seconds becomes -1.
                    previousTimer=previousTimer.AddSeconds(1);
                    seconds--;
                    Thread.Sleep(50);
                    
                } while (seconds > 0);

                TimeSpan diff2 = norm - previousTimer;
                // Moves previousTimer up to norm only when the loop left it behind. If it is at or
                // past norm, it is kept.
                if(diff2.TotalSeconds > 0)
                {
                    previousTimer = norm;
                }
            }
            catch (Exception ee)
            {
                Console.WriteLine("Timing Events problem: " + ee.Message);
                Console.WriteLine(ee.StackTrace);

            }
            finally
            {
                timer.Start();
            }
        }

        private static double GetSleepTime()
        {
            // Returns the milliseconds from now until the next local midnight. OnSystemTimeChanged
            // sets the timer interval to this value.
            var firstTick = DateTime.Today
                                    .AddDays(1);

            var sleepTime = (
                                firstTick - DateTime.Now
                            ).TotalMilliseconds;
            return sleepTime;
        }

        /// <summary>
        /// True when a multiple of interval lies after lastSecond, up to and including second, so a
        /// tick that skips a second still takes its slot. On the first tick (lastSecond below 0)
        /// only second itself is checked.
        /// </summary>
        public static bool reachedMultiple(long second, long lastSecond, long interval)
        {
            // Example with interval 60: second 61 and lastSecond 58 give 1 and 0, which differ, so
            // the result is true. Second 61 with lastSecond -1 gives 61 % 60 = 1, so the result is
            // false.
            return lastSecond < 0 ? second % interval == 0 : second / interval != lastSecond / interval;
        }

        public static event EventHandler<LogicTimerEvent> SecondChanged;

        private static void OnSecondChanged(LogicTimerEvent ev)
        {
            // Raised with a null sender.
            SecondChanged?.Invoke(null, ev);
        }

        public static event EventHandler<LogicTimerEvent> MinuteChanged;
        private static void OnMinuteChanged(LogicTimerEvent ev)
        {
            MinuteChanged?.Invoke(null, ev);
        }

        public static event EventHandler<LogicTimerEvent> HourChanged;
        private static void OnHourChanged(LogicTimerEvent ev)
        {
            HourChanged?.Invoke(null, ev);
        }

        public static event EventHandler<LogicTimerEvent> DayChanged;
        private static void OnDayChanged(LogicTimerEvent ev)
        {
            DayChanged?.Invoke(null, ev);
        }

        public static event EventHandler<LogicTimerEvent> MonthChanged;
        private static void OnMonthChanged(LogicTimerEvent ev)
        {
            MonthChanged?.Invoke(null, ev);
        }

        public static event EventHandler<LogicTimerEvent> YearChanged;
        private static void OnYearChanged(LogicTimerEvent ev)
        {
            YearChanged?.Invoke(null, ev);
        }


        private static void OnSystemTimeChanged(object sender, EventArgs e)
        {
            timer.Interval = GetSleepTime();
        }

        public static void Stop()
        {
            // The generator thread sees this flag at its next check, after at most its current
            // pass and a 500 ms sleep.
            generator_thread_exit = true;
            timer.Stop();
            // After Dispose, init must run again to build a new timer.
            timer.Dispose();
        }
    }
}
