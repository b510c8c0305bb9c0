/*
 * Two-input boolean AND gate. Whenever either input connector changes, inChanged calls execute,
 * which reads both inputs, stores their conjunction in value and pushes it to the single output.
 * init must run first so that inputs[0], inputs[1] and outputs[0] exist before execute indexes
 * them.
 */
using System;

namespace Logic.Components
{
    class Logic
    {
        //AND

        public class AND : GarvoTix.Component
        {
            public override string execute(string info = null)
            {
                Boolean in1, in2;

                in1 = (Boolean)(inputs[0].getValue());
                in2 = (Boolean)(inputs[1].getValue());
                // Uses the non-short-circuit & on two bools, so true and false gives false. The
                // result is written to the output on every run, even when it equals the previous
                // value.
                value = in1 & in2;
                outputs[0].setValue(value);
                Console.WriteLine(in1.ToString() + " AND " + in2.ToString() + " = " + value.ToString());
                return "";
            }

            public override int init(GarvoTix.PlugIn p)
            {
                //Inputs
                this.addInput("0", "0", "bool", "", "IN1");
                this.addInput("0", "0", "bool", "", "IN2");


                //Outgoing Connectors
                this.addOutput("0", "0", "bool", "", "OUT1");

                return base.init(p);
            }

            public override void inChanged(object sender, GarvoTix.PropertyChangeEventArgs ca)
            {
                GarvoTix.Connector con = (GarvoTix.Connector)sender;
                GarvoTix.Component comp = con.component;
                Console.WriteLine("COMPONENT inChanged: " + comp.uid + " " + con.name);
                execute("");
            }

            public override int start()
            {
                Console.WriteLine("AND Start");
                return 0;
            }

            public override int stop()
            {
                return 0;
            }
        }
    }
}
