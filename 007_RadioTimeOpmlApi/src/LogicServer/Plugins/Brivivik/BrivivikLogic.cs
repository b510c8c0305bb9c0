/*
 * Keeps the lists of probes, groups, automatic units and coolers, and starts a background thread
 * that wakes every 100 milliseconds.
 */
using System.Collections.Generic;

namespace LogicServer.Plugins.Brivivik
{
    public class BrivivikLogic
    {
        public List<Sonda> sonde;
        public List<Gruppo> gruppi;

        public List<Automatico> automatici;
        public List<Raffrescatore> raffrescatori;

        public void startLogic()
        {
            // The thread runs function1, which never returns, so each call to startLogic adds
            // another permanently running thread.
            System.Threading.Thread t = new System.Threading.Thread(function1);
            t.Start();
        }

        void function1()
        {
            while (true) {
                System.Threading.Thread.Sleep(100);
            }
        }

    }
}
