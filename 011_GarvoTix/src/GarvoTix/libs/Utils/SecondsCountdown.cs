/*
 * Runs a one-shot countdown of whole seconds that calls cb with obj when it ends. If secondsCB is
 * given, it is called with obj every second until then. Both callbacks run on timer threads, not
 * the caller's.
 */
using System;

namespace GarvoTix.libs.Utils
{
    public class SecondsCountdown
    {
        System.Timers.Timer t = new System.Timers.Timer();
        System.Timers.Timer tseconds = new System.Timers.Timer();
        Func<object, SecondsCountdown,int> _cb, _secondsCB;
        object _obj;

        DateTime time;
        double secondsToCount;

        public SecondsCountdown(int seconds, Func<object, SecondsCountdown, int> cb, object obj, Func<object, SecondsCountdown, int> secondsCB = null)
        {
            secondsToCount = seconds;
            _cb = cb;
            _secondsCB = secondsCB;
            _obj = obj;
            // seconds must be positive, since a Timer interval of zero or less throws.
            t.Interval = seconds * 1000;
            t.Elapsed += T_Elapsed;
            t.Start();
            time = DateTime.UtcNow;

            if (secondsCB != null)
            {
                tseconds.Interval = 1000;
                tseconds.Elapsed += Tseconds_Elapsed;
                tseconds.Start();
            }
        }

        private void Tseconds_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _secondsCB.Invoke(_obj, this);
        }

        private void T_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopping first makes the auto-reset timer fire cb only once and also halts the
            // per-second ticks.
            stop();
            _cb.Invoke(_obj, this);
        }

        public int getSecondsToTheEnd()
        {
            TimeSpan t = (DateTime.UtcNow - time);
            // Returns the remaining seconds, rounded: with 10 seconds and 3.4 elapsed, 6.6 rounds
            // to 7.
            return (int)Math.Round(secondsToCount - t.TotalSeconds);
        }

        public void stop()
        {
            t.Stop();
            t.Close();
            t.Dispose();

            tseconds.Stop();
            tseconds.Close();
            tseconds.Dispose();
        }
    }
}
