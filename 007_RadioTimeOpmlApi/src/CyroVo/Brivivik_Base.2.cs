/*
 * Defines a component that, when the host reports its components ready, writes a debug message,
 * raises the process-wide HTTP connection limit and reports its initialization complete. Its start
 * override does nothing and returns 0.
 */
using System;


using System.Net;


using GarvoTix;
using Logic.Components;
using Logic.Components.EVE;


using System.ComponentModel.Composition;


namespace CyroVo
{
    public class Brivivik_Base : EVESuperBase
    {

        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "Brivivik_Base";
            company = "JALROVEX";
            originalUID = "Brivivik_Base";
        }

        public override int start()
        { return 0; }

        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try
            {
                base.EVEdebug("Cyrovo Started", this);
                startAfterComponentsReady();
            }
            catch (Exception e1)
            {
                Console.WriteLine(e1.Message);
            }
        }

        bool alreadyStarted = false;
        bool isMyComponent(GarvoTix.Component c)
        {
            return true;
        }


        public override void startAfterComponentsReady()
        {
            // The flag makes a second call return at once, so the connection limit is set and
            // OnInitComplete is raised only once per instance.
            if (alreadyStarted) return;
            alreadyStarted = true;

            System.Net.ServicePointManager.DefaultConnectionLimit = 100; 





            OnInitComplete();
        }

    }
}
