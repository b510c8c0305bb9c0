/*
 * Buffers MQTT publications for each configured broker and sends them from one background thread
 * per broker. The constructor parses the port, starts a thread running PublishThread over the
 * instance's own message queue, and registers the instance in a static dictionary by id.
 * Publishers later find it there through getBroker. Producers on any thread enqueue Message
 * objects, and the broker thread reconnects when needed and takes one message per 100 ms pass. The
 * static baseObject must be set before a thread starts, because PublishThread logs through it.
 */
using System;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using System.Text;
using System.Threading;
using Logic.Components.EVE;
using System.Collections.Concurrent;
using MQTTPublish_Plugin;
using System.Collections.Generic;

namespace MQTTPublish
{
    class PublishBroker
    {
        public static MQTTPublish_Base baseObject;
        public EVEParameter mainComponent;
        public EVEParameter EVEerror;
        public EVEParameter EVEstatus;

        /// <summary>
        /// Registry shared by all instances and keyed by the configuration id, so a second broker
        /// with the same id makes Add throw into the constructor's catch.
        /// </summary>
        static Dictionary<string, PublishBroker> brokers = new Dictionary<string, PublishBroker>();

        string _ip = "";
        int _port = -1;
        string _username = "";
        string _password = "";
        bool connected = false;

        public ConcurrentQueue<Message> messages = new ConcurrentQueue<Message>();
        public class Message {
            public string path;
            public string text;
        }

        public PublishBroker(string id, string ip, string port, string username, string password, string clientid, EVEParameter status, EVEParameter error)
        {
            try
            {
                _ip = ip;
                // A non-numeric port throws here, before the thread starts or the instance is
                // registered, so getBroker later returns null for this id.
                _port = Convert.ToInt32(port);
                _username = username;
                _password = password;
                
                Thread t = new Thread(() => PublishThread(_ip, _port, _username, _password, clientid, messages));
                t.IsBackground = true;
                t.Start();
                brokers.Add(id, this);
                EVEstatus = status;
                EVEerror = error;
            }
            catch (Exception e)
            {
                Console.WriteLine("MQTT parameters are wrong");
            }
        }

        public static PublishBroker getBroker(string id)
        {
            try
            {
                // An unknown or null id throws, and the catch maps both to null, which Publisher
                // treats as having no broker.
                return brokers[id];
            }
            catch
            {
                return null;
            }
        }

        public void PublishThread(string ip, int port, string username, string password, string clientid, ConcurrentQueue<Message> messages)
        {
            MqttClient client;
            try
            {
                client = new MqttClient(ip, port, false, MqttSslProtocols.None, null, null);

            }
            catch (Exception e)
            {
                baseObject.EVEdebug("Host problem on host in PublishThread ");
                return;
            }
            // An empty client id is replaced by a fresh GUID, so each run connects under a
            // different id.
            if (clientid == "")
                clientid = Guid.NewGuid().ToString();

            while (true)
            {
                try
                {
                    if (!client.IsConnected)
                    {
                        try
                        {
                            client.Connect(clientid, username, password);
                            baseObject.EVEdebug("Connected > " + client.IsConnected);
                            if (EVEstatus != null)
                            {
                                EVEstatus.updateValue(!client.IsConnected);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                    }
                    // Only one message is dequeued per 100 ms pass, which caps throughput near ten
                    // messages per second.
                    if (!messages.IsEmpty)
                    {
                        baseObject.EVEdebug("Publish > messages: " + messages.Count);
                        Message message;
                        messages.TryDequeue(out message);
                        if (message != null)
                        {
                            baseObject.EVEdebug("Publish > " + message.path + "=" + message.text);
                            // A message dequeued while disconnected is discarded rather than
                            // requeued; publishing uses QoS 2 with the retain flag set, so the
                            // broker keeps the last value for new subscribers.
                            if (client.IsConnected)
                                client.Publish(message.path, Encoding.UTF8.GetBytes(message.text), MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE, true);
                        }
                    }
                }
                catch (Exception e)
                {
                }
                Thread.Sleep(100);
            }
        }

    }


}
