/*
 * Raises DayChanged at each local midnight, using a static timer built the first time the class is
 * used. The first wait is the milliseconds left until the next midnight. Each Elapsed handler
 * raises the event and then recomputes that wait, so the timer lines up with midnight again every
 * day.
 */
using System;
using System.Timers;

namespace GarvoTix.libs.Utils
{
    public static class MidnightNotifier
    {
        private static readonly Timer timer;

        static MidnightNotifier()
        {
            timer = new Timer(GetSleepTime());
            timer.Elapsed += (s, e) =>
            {
                OnDayChanged();
                timer.Interval = GetSleepTime();
            };

            timer.Start();
        }

        private static double GetSleepTime()
        {
            var firstTick = DateTime.Today
                                    .AddDays(1);

            var sleepTime = (
                                firstTick - DateTime.Now
                            ).TotalMilliseconds;
            return sleepTime;
        }

        public static event EventHandler<EventArgs> DayChanged;

        private static void OnDayChanged()
        {
            // Subscribers get a null sender and null event args, so they must not read either one.
            DayChanged?.Invoke(null, null);
        }
        private static void OnSystemTimeChanged(object sender, EventArgs e)
        {
            timer.Interval = GetSleepTime();
        }
    }
}
