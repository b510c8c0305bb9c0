/*
 * Delay and Clock are components driven by a System.Timers.Timer whose interval comes from the
 * constructor parameter in milliseconds. Each one attaches its Elapsed handler in init, so no
 * timer event changes the output until init has run. Delay holds OUT1 false whenever an input
 * changes and sets it true once the interval passes after the last start. Clock flips a stored
 * bool on every tick while it is started and copies it to OUT1. Dispose releases the timer.
 */
using System;
using GarvoTix;

namespace Logic.Components
{
    class TimerComponents
    {
        public TimerComponents() 
        {

        }

        public class Delay : Component, IDisposable
        {
            private System.Timers.Timer aTimer = new System.Timers.Timer();
            public void Dispose()
            {
                aTimer.Dispose();
            } 

            public Delay(string par)
            {
                // An empty parameter keeps the timer's default interval; non-numeric text makes
                // Convert.ToInt32 throw here.
                if (par != "")
                    setTimer(Convert.ToInt32(par));
            }

            public override string execute(string info = null)
            {
                // Reset path: clears the output and cancels a pending delay, so OUT1 stays false
                // until the next input change.
                getFromName("OUT1").setValue(false);
                aTimer.Stop();
                return "";
            }

            public override int init(PlugIn p)
            {
                addInput("0", "0", "bool", "", "IN1");
                addOutput("0", "0", "bool", "", "OUT1");
                aTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
                return (base.init(p));
            }

            public void setTimer(int milli)
            {
                aTimer.Interval = milli;
            }

            public override void inChanged(Object sender, PropertyChangeEventArgs ca)
            {
                GarvoTix.Connector snd = (Connector)sender;
                Console.WriteLine("COMPONENT inChanged: " + snd.name);
                   getFromName("OUT1").setValue(false);
                // Starting after forcing OUT1 false gives a low output for the whole interval,
                // then a high one.
                aTimer.Start();
               
            }

            private void OnTimedEvent(System.Object source, System.Timers.ElapsedEventArgs e)
            {
                getFromName("OUT1").setValue(true);
                // AutoReset is true by default, so stopping here makes the delay fire once per
                // input change instead of repeating.
                aTimer.Stop();
            }

        }

        public class Clock : Component, IDisposable
        {
            private System.Timers.Timer aTimer = new System.Timers.Timer();
            public void Dispose()
            {
                aTimer.Dispose();
            }

            public Clock(string par)
            {
                if (par != "")
                    setTimer(Convert.ToInt32(par));
            }

            public override string execute(string info = null)
            {
                // init sets value to false, so ticks give true, false, true, and so on.
                value = !((bool)value);
                getFromName("OUT1").setValue(value);
                Console.WriteLine("EXECUTED timer =" + value);
                return "";
            }

            public override int init(PlugIn p)
            {
                value = false;
                addOutput("0", "0", "bool", "", "OUT1");
                aTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
                return (base.init(p));
            }

            public void setTimer(int milli)
            {
                aTimer.Interval = milli;
            }

            public override int start()
            {
                // The output changes only while Enabled is true; the first toggle comes one
                // interval after start.
                aTimer.Enabled = true;
                return 0;
            }

            public override int stop()
            {
                aTimer.Enabled = false;
                return 0;
            }

            private void OnTimedEvent(System.Object source, System.Timers.ElapsedEventArgs e)
            {
                Console.WriteLine("Timer time " + aTimer.Interval.ToString());
                execute();
            }

        }
    }
}
