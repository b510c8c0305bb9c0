/*
 * Runs an embedded M2Mqtt broker inside the plugin host. The first call of
 * startAfterComponentsReady raises the HTTP connection limit and starts a dedicated thread that
 * creates and starts the broker. It then signals init completion without waiting for the broker.
 * The broker lives in a static field, so every instance in the process sees the same one.
 */
using System;
using System.Collections.Generic;
using GarvoTix;
using System.Threading;
using System.ComponentModel.Composition;
using System.Collections.Concurrent;
using Logic.Components;
using Logic.Components.EVE;
using uPLibrary.Networking.M2Mqtt;

namespace MQTTBroker_Plugin
{
    public class MQTTBroker_Base : EVESuperBase
    {

        public static Dictionary<string, object> objectsDictionary = null;

        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "MQTTBroker_Base";
            company = "JALROVEX";
            originalUID = "MQTTBroker_Base";
        }

        public override int start()
        { return 0; }

        public override void EVEcomponentsReady(object s=null,EventArgs e=null)
        {
            try
            {
               
                base.EVEdebug("MQTTBroker plugin Started", this);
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




        public override  void startAfterComponentsReady()
        {
            // Later calls return here, so only one broker thread is started per instance.
            if (alreadyStarted) return;
            alreadyStarted = true;

          System.Net.ServicePointManager.DefaultConnectionLimit = 100; // Decides how many request at a time will be processed

            // parte il broker se non già partito

                Thread tmqtt = new Thread(brokerThread);
                // A new Thread is a foreground thread by default, and this one never ends, so it
                // keeps the process alive. OnInitComplete runs right after Start, not after the
                // broker is listening.
                tmqtt.Start();
            
            



            OnInitComplete();
        }


        private static MqttBroker broker;
        public static void brokerThread()
        {
            broker = new MqttBroker();
            broker.Start();
            // The endless sleep loop only keeps this thread from finishing. It never exits.
            while(true)
            {
                Thread.Sleep(3000);
            }
        }

       





    }
}
