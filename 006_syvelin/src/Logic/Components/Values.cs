/*
 * Fixed gives a constant number: init parses the text parameters as a double and writes it once to
 * its only float output, and start and stop leave it unchanged.
 */
using System;
using GarvoTix;

namespace Logic.Components
{
    class Values
    {
        public Values() {}

        public class Fixed : Component
        {
            public override int init(PlugIn p)
            {
                value = Convert.ToDouble(parameters);
                addOutput("0", "0", "float", "", "OUT1");
                outputs[0].setValue(value);
                return (base.init(p));
            }

            public override int start()
            {
                Console.WriteLine("Fixed value started with value: " + value?.ToString());
                return 0;
            }

            public override int stop()
            {
                return 0;
            }
        }
    }
}
