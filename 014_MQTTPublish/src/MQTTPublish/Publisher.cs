using System;
using Logic.Components.EVE;
using System.Timers;
using MQTTPublish_Plugin;
using GarvoTix;

namespace MQTTPublish
{
    /// <summary>
    /// Builds a message from one parameter's current value and hands it to a broker's queue, on a
    /// timer tick or on a value change.
    /// </summary>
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
        /// A value change publishes immediately, outside the timer schedule.
        /// </summary>
        private void _componentToPublish_Change(object sender, ComponentChangeEventArgs ca)
        {
            Every_Elapsed();
        }

        /// <summary>
        /// Default arguments let the change handler call this without timer arguments.
        /// </summary>
        private void Every_Elapsed(object sender = null, ElapsedEventArgs e = null)
        {
            PublishBroker.Message message = new PublishBroker.Message();
            message.path = _topic;
            message.text = _prefix + _componentToPublish.getValueAsString();
            // With no broker the message is discarded.
            if (_broker != null )
                _broker.messages.Enqueue(message);
        }

    }
}
