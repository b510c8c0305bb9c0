using System;
using GarvoTix;
using Logic.TimeSeriesDataBase;
using Logic.Functionality;
using Logic.Components.EVE;
using System.Collections.Generic;
using MQTTPublish;

namespace MQTTPublish_Plugin {
    /// <summary>
    /// Root component of the plugin; its real work starts once the server reports all components
    /// ready.
    /// </summary>
    public class MQTTPublish_Base : EVESuperBase
    {
        bool alreadyStarted = false;

        public static Dictionary<string,object> objectsDictionary;
        //üenter the behavior of the component upon initialization, creation and start/restart of the system
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "MQTTPublish_Base";
            company = "JALROVEX";
            originalUID = "MQTTPublish_Base";
        }

        /// <summary>
        /// Nothing runs at start; setup waits for EVEcomponentsReady.
        /// </summary>
        public override int start()
        {
            return 0;
        }

        // This method is to be called when all components are ready
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            // Exceptions are only written to the console so a setup failure cannot stop the
            // server's ready notification.
            try
            {
                EVEdebug("MQTTPublish plugin Started", this) ;

                startAfterComponentsReady();

              
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

            }
        }

        
        /// <summary>
        /// Every component is accepted.
        /// </summary>
        bool isMyComponent(Component c)
        {
            return true;
        }

    }
}
