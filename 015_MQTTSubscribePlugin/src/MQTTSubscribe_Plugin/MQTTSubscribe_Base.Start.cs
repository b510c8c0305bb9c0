using System;
using System.Collections.Generic;
using GarvoTix;
using Logic.Components.EVE;
using Newtonsoft.Json.Linq;

namespace MQTTSubscribe_Plugin
{
    public partial class MQTTSubscribe_Base
    {
        /// <summary>
        /// Parameters whose customData names the plugin "MQTTSubscribe": those with "ip" are brokers
        /// (keys id, ip, port, username, password, clientid, status, error), those with "topic"
        /// are subscribers (keys componentToSubscribe, brokerID, topic, prefix). Brokers are built
        /// first, as subscribers look theirs up by id.
        /// </summary>
        public override void startAfterComponentsReady()
        {
            if (alreadyStarted)
                return;
            alreadyStarted = true;
            objectsDictionary = new Dictionary<string, object>();
            Subscribe.SubscribeBroker.baseObject = this;
            List<Component> l = PlugIn.globalComponentList.findComponentsForSpecificPlugin("MQTTSubscribe");
            foreach (bool brokers in new bool[] { true, false })
            {
                foreach (Component item in l)
                {
                    try
                    {
                        JObject cd = JObject.Parse(item.customData);
                        if (brokers && cd["ip"] != null)
                        {
                            EVEParameter status = null, error = null;
                            searchByParameterId((string)cd["status"], ref status);
                            searchByParameterId((string)cd["error"], ref error);
                            Subscribe.SubscribeBroker broker = new Subscribe.SubscribeBroker((string)cd["id"], (string)cd["ip"], (string)cd["port"] ?? "1883",
                                (string)cd["username"] ?? "", (string)cd["password"] ?? "", (string)cd["clientid"] ?? "", status, error);
                            subscribeBrokerList.Add(broker);
                            objectsDictionary.Add(item.EVE_ID.ToString(), broker);
                        }
                        else if (!brokers && cd["topic"] != null)
                        {
                            EVEParameter component = null;
                            searchByParameterId((string)cd["componentToSubscribe"], ref component);
                            MQTTSubscribe.Subscriber subscriber = new MQTTSubscribe.Subscriber(component, (string)cd["brokerID"], (string)cd["topic"], (string)cd["prefix"] ?? "");
                            subscriber.baseObject = this;
                            SubscriberList.Add(subscriber);
                            objectsDictionary.Add(item.EVE_ID.ToString(), subscriber);
                        }
                    }
                    catch (Exception e)
                    {
                        EVEdebug("Error checking input parameters " + e.Message, this);
                    }
                }
            }
            OnInitComplete();
        }
    }
}
