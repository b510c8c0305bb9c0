/*
 * Builds the plugin's runtime objects once all platform components are ready.
 * startAfterComponentsReady reads the JSON customData of each component found for this plugin and
 * creates PublishBroker or Publisher instances. It stores them in a static dictionary keyed by
 * EVE_ID and then signals completion through OnInitComplete. This instance also serves as the
 * logging target for brokers through the static PublishBroker.baseObject.
 */
using System;
using GarvoTix;
using Logic.Components.EVE;
using System.Collections.Generic;
using MQTTPublish;
using Newtonsoft.Json.Linq;

namespace MQTTPublish_Plugin {
    public class MQTTPublish_Base : EVESuperBase
    {
        /// <summary>
        /// Guards against repeated calls, so brokers and their threads are created only once per
        /// instance.
        /// </summary>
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

        public override int start()
        {
            return 0;
        }

        // This method is to be called when all components are ready
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try
            {
                EVEdebug("MQTTPublish plugin Started", this) ;

                startAfterComponentsReady();

              
            }
            catch (Exception ex)
            {
                // Startup failures here reach only the console, not EVEdebug.
                Console.WriteLine(ex.Message);

            }
        }

        /// <summary>
        /// Parameters whose customData names the plugin "MQTTPublish": those with "ip" are brokers
        /// (keys id, ip, port, username, password, clientid, status, error), those with "topic"
        /// are publishers (keys componentToPublish, brokerID, topic, everyseconds, prefix).
        /// Brokers are built first, as publishers look theirs up by id.
        /// </summary>
        public override void startAfterComponentsReady()
        {
            if (alreadyStarted)
                return;
            alreadyStarted = true;
            objectsDictionary = new Dictionary<string, object>();
            // Set before any broker exists, because each broker thread logs through it from the
            // moment it starts.
            PublishBroker.baseObject = this;
            List<Component> l = PlugIn.globalComponentList.findComponentsForSpecificPlugin("MQTTPublish");
            // The outer loop makes two passes over the same list, first true and then false, so
            // every customData string is parsed twice.
            foreach (bool brokers in new bool[] { true, false })
            {
                foreach (Component item in l)
                {
                    try
                    {
                        // Malformed JSON throws and is logged for each item in each pass, and only
                        // that item is skipped.
                        JObject cd = JObject.Parse(item.customData);
                        if (brokers && cd["ip"] != null)
                        {
                            EVEParameter status = null, error = null;
                            searchByParameterId((string)cd["status"], ref status);
                            searchByParameterId((string)cd["error"], ref error);
                            // Missing keys fall back to defaults: port "1883" and an empty
                            // username, password and client id.
                            PublishBroker broker = new PublishBroker((string)cd["id"], (string)cd["ip"], (string)cd["port"] ?? "1883",
                                (string)cd["username"] ?? "", (string)cd["password"] ?? "", (string)cd["clientid"] ?? "", status, error);
                            broker.mainComponent = (EVEParameter)item;
                            objectsDictionary.Add(item.EVE_ID.ToString(), broker);
                        }
                        else if (!brokers && cd["topic"] != null)
                        {
                            EVEParameter component = null;
                            searchByParameterId((string)cd["componentToPublish"], ref component);
                            // A missing everyseconds becomes 0, so that publisher sends only on
                            // value changes; a non-numeric value throws and is logged.
                            Publisher publisher = new Publisher((EVEParameter)item, component, (string)cd["brokerID"], (string)cd["topic"],
                                Convert.ToInt32((string)cd["everyseconds"] ?? "0"), (string)cd["prefix"] ?? "");
                            publisher.baseObject = this;
                            objectsDictionary.Add(item.EVE_ID.ToString(), publisher);
                        }
                    }
                    catch (Exception e)
                    {
                        EVEdebug("Error checking input parameters " + e.Message, this);
                    }
                }
            }
            // Runs even when some items failed, because each item's errors are caught inside the
            // loop.
            OnInitComplete();
        }

        bool isMyComponent(Component c)
        {
            return true;
        }

    }
}
