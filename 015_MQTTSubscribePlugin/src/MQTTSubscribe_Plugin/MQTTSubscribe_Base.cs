/*
 * Host component that identifies itself to the host and starts the plugin's work once the host
 * reports all components ready. The static lists hold the brokers and subscribers shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Logic.Components.EVE;
using GarvoTix;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using System.Collections.Concurrent;

using MQTTSubscribe_Plugin;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MQTTSubscribe_Plugin
{
    public partial class MQTTSubscribe_Base : EVESuperBase
    {
        public static List<Subscribe.SubscribeBroker> subscribeBrokerList = new List<Subscribe.SubscribeBroker>();
        public static List<MQTTSubscribe.Subscriber> SubscriberList = new List<MQTTSubscribe.Subscriber>();
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "MQTTSubscribe_Base";
            company = "JALROVEX";
            originalUID = "MQTTSubscribe_Base";
        }
        public static Dictionary<string, object> objectsDictionary;
        bool alreadyStarted = false;

        /// <summary>
        /// Does no work here; startup waits for EVEcomponentsReady.
        /// </summary>
        public override int start()
        {
            return 0;
        }

        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try
            {
                this.EVEdebug("MQTTSubscribe plugin Started", this);
                // Any exception from startup is only written to the console, so the host is never
                // told that startup failed.
                startAfterComponentsReady();
           }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        private bool isMyComponent(Component c)
        {
            // Accepts every component.
            return (true);
        }
    }
}
