/*
 * Counts changes on the bool input that follow a remembered false input: the int output is
 * incremented, and the count before the increment is printed and written to log.txt.
 */
using Logic;
using GarvoTix;
using System;
using System.Timers;

namespace Logic.Components
{
    class Counter : GarvoTix.ComponentBase
    {
        bool oldIn = false;

        public override string execute(string info = null)
        {
            // The cast expects the output to hold a boxed int.
            int count = (int)outputs[0].getValue();
            outputs[0].setValue(count + 1);
            Console.WriteLine(count);


            this.logOnFile(count.ToString());

            return "";
        }
        public override int init(PlugIn p)
        {
            startLog("log.txt");
            addInput("0", "0", "bool", "", "IN1");
            addOutput("0", "0", "int", "", "OUT1");

            return base.init(p);
        }

        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            execute("");
        }

        public override void inChanged(object sender, PropertyChangeEventArgs ca)
       {
            // oldIn is read before it is updated, so a change from false to true counts once and a
            // change from true to false does not.
            if (oldIn == false)
                execute("");
            oldIn = (bool)inputs[0].getValue();
        }
        public override int start()
        {
            Console.WriteLine("Counter Start");

            return 0;
        }
        public override int stop()
        {
            return 0;

        }
    }

}
