/*
 * Nests Dummy, a component that hands its connectors to another component: replace gives the
 * target Dummy's inputs and outputs and then records it in subComponents. Dummy's own execute
 * returns an empty string and inChanged does nothing, whether or not subComponents holds anything.
 */
using GarvoTix;
using Logic.Components.EVE;
using System;

namespace Logic.Components
{
    class Utils
    {
        public class Dummy : GarvoTix.Component
        {
            public override string execute(string info = null)
            {

                if (subComponents.Empty() == false)
                {
                    return "";
                }



                return "";
            }

            public void replace(Component c)
            {
                c.inputs = inputs;
                c.outputs = outputs;

                subComponents.Add(c);
            }

            public override int init(PlugIn p)
            {
                return base.init(p);
            }
            public override int start()
            {
                Console.WriteLine("Dummy Start");
                return 0;
            }
            public override int stop()
            {
                return 0;
            }

            public override void inChanged(object sender, PropertyChangeEventArgs ca)
            {
                if (subComponents.Empty() == false)
                {

                }

            }
        }
    }
}
