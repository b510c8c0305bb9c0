/*
 * Routes MQTT messages on one topic into a host parameter. The constructor queues a subscription
 * on the broker registered under the given id, and that broker's thread later attaches
 * Client_MqttMsgPublishReceived to its client. From then on, each message the client delivers is
 * filtered by topic and prefix, and the remaining text is written to the parameter.
 */
using Logic.Components.EVE;
using MQTTSubscribe_Plugin;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using System.Timers;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using Subscribe;
using System.Net.NetworkInformation;
using GarvoTix;

namespace MQTTSubscribe
{
    public class Subscriber
    {
        EVEParameter _componentToSubscribe;
        public MQTTSubscribe_Base baseObject;

        SubscribeBroker _broker;
        string _brokerID;
        string _topic;
        string _prefix;
        int _everyseconds;
        System.Timers.Timer every;

        /// <summary>
        /// Settings come from the widget parameter's customData, one key per argument name
        /// (componentToSubscribe is a parameter id); the broker's thread sends the subscription.
        /// </summary>
        public Subscriber(EVEParameter componentToSubscribe, string brokerID, string topic, string prefix)
        {
            _componentToSubscribe = componentToSubscribe;
            _brokerID = brokerID;
            // A broker must already be registered under brokerID, because getBroker returns null
            // for an unknown id.
            _broker = SubscribeBroker.getBroker(brokerID);
            _topic = topic;
            _prefix = prefix;
            SubscribeBroker.PendingSubscription ps = new SubscribeBroker.PendingSubscription();
            ps.Topic = new string[] { _topic };
            ps.qosLevels = new byte[] { MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE };
            ps.cb = Client_MqttMsgPublishReceived;
            _broker.pendingSubscriptions.Enqueue(ps);
        }

        public void Client_MqttMsgPublishReceived(object sender, MqttMsgPublishEventArgs e)
        {
            // The handler sits on the client's shared publish event, so it also receives messages
            // meant for other subscribers' topics; because the comparison is exact, a wildcard
            // topic here never matches.
            if (e.Topic != _topic) return;
            string message = System.Text.Encoding.Default.GetString(e.Message);

            if (message.StartsWith(_prefix, StringComparison.Ordinal))
            {
                // Replace strips every occurrence of the prefix, not only the leading one: with
                // prefix "T:", the message "T:1T:2" becomes "12".
                if (_prefix.Length>0) message = message.Replace(_prefix, "");
                System.Console.WriteLine("Message received: " + message);
                _componentToSubscribe.updateValue(message);
            }
        }
    }

    public class widgetFunction
    {
        public MQTTSubscribe_Base baseObject;
        public void configure()
        {
        }
    }
}
