/*
 * Compares two float inputs with the operator text held in parameters and drives one bool output.
 * Each input change goes through inChanged to execute, which evaluates the comparison. The output
 * is written only when the result differs from the stored value, so repeated equal results cause
 * no downstream update. init creates the two float inputs and the bool output that execute
 * indexes.
 */
using System;

namespace Logic.Components
{
    class Operators
    {
        public class Comparator : GarvoTix.Component
        {
            public override string execute(string info = null)
            {
                Boolean value = false;
                float in1, in2;

                in1 = (float)(inputs[0].getValue());
                in2 = (float)(inputs[1].getValue());
                // The four checks are independent. Any parameters text other than >, <, <= or >=
                // leaves value false, so == with inputs 3 and 3 yields false.
                if (parameters == ">")
                {
                    if (in1 > in2)
                    {
                        value = true;
                    }
                }
                if (parameters == "<")
                {
                    if (in1 < in2)
                    {
                        value = true;
                    }
                }
                if (parameters == "<=")
                {
                    if (in1 <= in2)
                    {
                        value = true;
                    }
                }
                if (parameters == ">=")
                {
                    if (in1 >= in2)
                    {
                        value = true;
                    }
                }

                // Change detection: if the stored value is false, IN1=5 and IN2=2 with > stores
                // and sends true. A later run with IN1=6 gives true again and sends nothing.
                if ((Boolean)this.value != value)
                {
                    this.value = value;
                    outputs[0].setValue(value);
                }
                return "";
            }

            public override int init(GarvoTix.PlugIn p)
            {
                //Inputs
                this.addInput("0", "0", "float", "", "IN1");
                this.addInput("0", "0", "float", "", "IN2");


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
                Console.WriteLine("Operator Start");
                return 0;
            }

            public override int stop()
            {
                return 0;
            }
        }
    }
}
