/*
 * Links one source parameter to a topic on a broker. Each change event, and optionally a timer,
 * enqueues the prefixed current value on the broker's queue for its thread to publish. The broker
 * is looked up only once, in the constructor.
 */
using System;
using Logic.Components.EVE;
using System.Timers;
using MQTTPublish_Plugin;
using GarvoTix;

namespace MQTTPublish
{
    class Publisher
    {
        EVEParameter _componentToPublish;
        EVEParameter mainComponent;
        public MQTTPublish_Base baseObject;
        PublishBroker _broker;
        String _brokerID;
        string _topic;
        int _everyseconds;
        string _prefix;
        Timer every;

        /// <summary>
        /// Settings come from the widget parameter's customData, one key per argument name
        /// (componentToPublish is a parameter id).
        /// </summary>
        public Publisher(EVEParameter mainComponent, EVEParameter componentToPublish, string brokerID, string topic, int everyseconds, string prefix)
        {
            this.mainComponent = mainComponent;
            _componentToPublish = componentToPublish;
            _brokerID = brokerID;
            _broker = PublishBroker.getBroker(brokerID);
            _topic = topic;
            _everyseconds = everyseconds;
            _prefix = prefix;
            // A null componentToPublish throws here, and the caller's catch logs it.
            _componentToPublish.Change += _componentToPublish_Change;
            // Zero or a negative value disables periodic publishing; for example, 5 gives a 5000
            // ms interval.
            if (_everyseconds > 0)
            {
                every = new Timer(_everyseconds * 1000);
                every.Elapsed += Every_Elapsed;
                every.Start();
            }
        }

        private void _componentToPublish_Change(object sender, ComponentChangeEventArgs ca)
        {
            Every_Elapsed();
        }

        private void Every_Elapsed(object sender = null, ElapsedEventArgs e = null)
        {
            PublishBroker.Message message = new PublishBroker.Message();
            message.path = _topic;
            // With prefix "T=" and a value string "21.5", the payload is "T=21.5".
            message.text = _prefix + _componentToPublish.getValueAsString();
            // If the broker id was unknown at construction, _broker stays null and every value is
            // dropped without notice.
            if (_broker != null )
                _broker.messages.Enqueue(message);
        }

    }
}
