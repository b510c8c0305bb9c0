/*
 * Holds one MQTT connection per broker id and keeps it alive on a background thread. The
 * constructor records the connection settings, starts subscriberThread and registers the broker in
 * a static table that getBroker looks up. Subscribers only enqueue PendingSubscription objects.
 * The thread polls every 100 ms: it connects and reconnects, reports the connection state, and
 * while connected drains the queue by attaching each callback to the client's publish event and
 * subscribing its topics.
 */
using Logic.Components.EVE;
using MQTTSubscribe_Plugin;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;


namespace Subscribe
{
    public class SubscribeBroker
    {
        /// <summary>
        /// Static and called after every connect that returns, so it must be set before any broker
        /// connects.
        /// </summary>
        public static MQTTSubscribe_Base baseObject;
        public MqttClient client;
        public EVEParameter EVEerror;
        public EVEParameter EVEstatus;

        string _ip = "";
        int _port = -1;
        string _username = "";
        string _password = "";

        bool connected = false;
        /// <summary>
        /// Keyed by the id given to the constructor and shared by all brokers.
        /// </summary>
        static Dictionary<string, SubscribeBroker> brokers = new Dictionary<string, SubscribeBroker>();

        public ConcurrentQueue<Message> messages = new ConcurrentQueue<Message>();
        public ConcurrentQueue<PendingSubscription> pendingSubscriptions = new ConcurrentQueue<PendingSubscription>();
        /// <summary>
        /// Subscriptions already sent; the clean session drops them, so they are sent again after
        /// every reconnect.
        /// </summary>
        List<PendingSubscription> subscribed = new List<PendingSubscription>();
        public class PendingSubscription
        {
            public string[] Topic;
            public byte[] qosLevels;
            public MqttClient.MqttMsgPublishEventHandler cb;
        }

        public class Message
        {

            public string path;
            public string text;
        }

        public SubscribeBroker(string id, string ip, string port, string username, string password, string clientid, EVEParameter status, EVEParameter error)
        {
            try
            {
                _ip = ip;
                // A non-numeric port throws here and is caught below, so no thread starts and the
                // broker is not registered.
                _port = Convert.ToInt32(port);
                _username = username;
                _password = password;

                // The thread starts before the broker is registered and before EVEstatus is set,
                // so its first connect may find status still null and skip the update.
                Thread thread = new Thread(() => subscriberThread(client, _ip, _port, _username, _password, clientid, messages, pendingSubscriptions));
                thread.IsBackground = true;
                thread.Start();

                // A duplicate id makes Add throw; the catch logs it, but the thread started above
                // keeps running, and status and error stay unset.
                brokers.Add(id, this);
                EVEstatus = status;
                EVEerror = error;
            }
            catch (Exception ex)
            {
                Console.WriteLine("MQTT parameters are wrong");
            }
        }

        public static SubscribeBroker getBroker(string id)
        {
            try
            {
                // An unknown id raises KeyNotFoundException, which is turned into null.
                return (brokers[id]);
            }
            catch
            {
                return null;
            }
        }

        public void subscriberThread(MqttClient client1, string ip, int port, string username, string password, string clientid, ConcurrentQueue<Message> messages, ConcurrentQueue<PendingSubscription> pendingSubscriptions)
        {
            client = new MqttClient(_ip, _port, false, null, null, MqttSslProtocols.None, null, null);


            if (clientid == "") clientid = Guid.NewGuid().ToString();
            // Countdown of 100 ms passes. Each connect call that returns sets it to 1000, so a
            // dropped connection is retried only once 1000 passes (about 100 s) have gone by since
            // that attempt. A Connect that throws leaves it at 0, so the next pass retries at
            // once.
            Int32 periodo_reconnect = 0;
            while (true)
            {
                try
                {
                    if (!client.IsConnected)
                    {
                        if (periodo_reconnect == 0)
                        {
                            client.Connect(clientid, username, password);
                            baseObject.EVEdebug("Connected > " + client.IsConnected.ToString(), null);
                            if (EVEstatus != null)
                        {
                            // The parameter receives true when the attempt left the client
                            // disconnected.
                            EVEstatus.updateValue(!client.IsConnected);   
                        }
                            // Handlers attached earlier stay on the same client object, so only
                            // the Subscribe calls are repeated.
                            if (client.IsConnected)
                                foreach (PendingSubscription done in subscribed)
                                    client.Subscribe(done.Topic, new byte[] { MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE });
                            periodo_reconnect = 1000;
                        }
                        else
                        {
                            periodo_reconnect--;
                        }


                    }
                    else
                    {
                        if (periodo_reconnect >0)
                        {
                            periodo_reconnect--;
                        }
                    // sottoscrizione
                    while (pendingSubscriptions.Count > 0)
                        {
                            // Queued subscriptions are drained only while connected; each callback
                            // is attached before its topics are subscribed, and is then recorded
                            // for later reconnects.
                            PendingSubscription ps;
                            pendingSubscriptions.TryDequeue(out ps);
                            client.MqttMsgPublishReceived += ps.cb;
                            string[] topics = ps.Topic;
                            client.Subscribe(topics, new byte[] { MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE });
                            subscribed.Add(ps);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors from connecting, subscribing or debug output are logged, and the loop
                    // keeps running.
                    Console.WriteLine(ex.Message);
                    System.Console.WriteLine(ex.StackTrace);
                }
                Thread.Sleep(100);
            }
        }
        private void Client_MqttMsgPublishReceived(object sender, MqttMsgPublishEventArgs e)
        {

            string message = System.Text.Encoding.Default.GetString(e.Message);
            System.Console.WriteLine("Message received: " + message);
        }
    }
}
