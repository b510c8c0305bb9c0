/*
 * Connects one KNX2 gateway entry of the project to an MQTT bus and to the EVE parameters bound to
 * it. configure takes the broker from the gateway JSON or a debug file, builds the bus and a
 * mediator around a single driver adapter, and registers each matching component with that
 * adapter. It then subscribes to the gateway's topics and starts the bus. Values written on the
 * EVE server then reach the adapter through EveManagerComponent_Change, which finds it in the
 * static map shared by all widgets.
 */
using GarvoTix;
using Logic.Components;
using Logic.Components.EVE;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using xknx.mediator;
using xLogicKnx.Knx2Parameters;

namespace xKnxLogic_Plugin
{



    public class xKnxLogicWidget : WidgetBase
    {
        public xKnxLogic_Base baseObject;
        /// <summary>
        /// Shared by every widget, so parameters of all gateways land in one map; xKnxLogic_Base
        /// replaces it before configuring gateways, and Add throws if a parameter is registered
        /// twice.
        /// </summary>
        public static Dictionary<EVEParameter, xknxDriverAdapter> _client_drivers = new Dictionary<EVEParameter, xknxDriverAdapter>();
        public IMediator mediator = null;


        public bus_channel.Mqtt.bus_channel_mqtt bus;

        public xKnxLogicWidget(xKnxLogic_Base b)
        {
            baseObject = b;
        }



        public void configure(JObject gw)
        {


            xknxDriverAdapter adapter = new xknxDriverAdapter(baseObject);

            string broker_ip = gw["knx/broker"].ToString();
            int port = 1883;
            try
            {
                string appLocation = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                string configDir = Path.Combine(appLocation, "plugins", "Knx2");
                if (!Directory.Exists(configDir))
                    Directory.CreateDirectory(configDir);

                // A DebugKnx2.txt JSON file with "broker" and "port" in plugins/Knx2 beside the
                // entry assembly overrides the gateway broker and the default port 1883; the
                // folder is created when missing.
                string debugConfigFile = Path.Combine(configDir, "DebugKnx2.txt");

                if (File.Exists(debugConfigFile))
                {
                    string configjson = File.ReadAllText(debugConfigFile);
                    JObject debugconfig = JsonConvert.DeserializeObject<JObject>(configjson);
                    broker_ip = debugconfig["broker"].ToString();
                    port = (int)debugconfig["port"];

                }
            }catch(Exception)
            {
                // Failures are only logged; if "broker" was read but "port" fails, the file's
                // broker is kept with port 1883.
                baseObject.EVEdebug("Error on reading debug config file", null, 9);
                
            }

            bus = new bus_channel.Mqtt.bus_channel_mqtt(gw["knx/UID"].ToString(), broker_ip, Guid.NewGuid().ToString(), port);
            // One adapter serves all parameters of this gateway and is handed to the mediator
            // together with the bus.
            mediator = new MediatorKnxMqtt(bus,adapter);
          
           


            // Only components whose "gateway" equals this gateway's "UId" are bound; the topics
            // and bus use the separate "knx/UID" value.
            List<JObject> Components = EVE.Project.JSON_Project.Components.Select(p =>
(JObject)p).Where(m => (string)m["gateway"] == (string)gw["UId"]).ToList();
            foreach (JObject b in Components)
            {

                EVEParameter param = (EVEParameter)PlugIn.globalComponentList.getByEVE_ID(Convert.ToInt32(b["UId"]));
                if(param == null)
                    continue;
              
                JObject payload = new JObject();
                // Every property whose name contains "knx" goes into the payload from which
                // KnxProprietiesFactory builds the parameter's KNX properties.
                List<JProperty> knx_tags = b.Properties().Select(p =>
                p).Where(p => p.Name.Contains("knx")).ToList();
                foreach (JProperty knx_tag in knx_tags)
                {
         
                        payload.Add(knx_tag);
                }


                param.Change += EveManagerComponent_Change;
                _client_drivers.Add(param, adapter);
                adapter.AddParam(param, KnxProprietiesFactory.Get(param, payload));
              





                payload = null;
            }

            List <bus_channel.Message.IMessage>  l = new List<bus_channel.Message.IMessage>();
            
            // In MQTT "+" matches exactly one topic level, so these cover "ev" topics one level
            // below the gateway, group events for any group, and "rs" topics; they are handed over
            // before Start.
            l.Add(new bus_channel.Message.MqttMessage("/jalrovex/knx_x1/" + gw["knx/UID"].ToString() + "/+/ev"));
            l.Add(new bus_channel.Message.MqttMessage("/jalrovex/knx_x1/" + gw["knx/UID"].ToString() + "/group/+/ev"));
            l.Add(new bus_channel.Message.MqttMessage("/jalrovex/knx_x1/" + gw["knx/UID"].ToString() + "/+/rs"));
            bus.AcceptMessages(l);
            bus.Start();
        }




        private void EveManagerComponent_Change(object sender, ComponentChangeEventArgs ca)
        {

            // Only values written on the EVE server (scope Write) are forwarded; physical
            // feedback, including what this plugin applies from the bus, and reads are ignored.
            if (ca._msg.changeType == Component.eChangeType.write)
            {
       
                    // Sliders are sent as a percentage rather than their raw value; the lookup
                    // succeeds for every parameter subscribed in configure.
                    if (ca.comp is EVESlider)
                        _client_drivers[(EVEParameter)ca.comp].OnChangeHandler((EVEParameter)ca.comp, ((EVESlider)ca.comp).getValueAsPercent());
                    else
                        _client_drivers[(EVEParameter)ca.comp].OnChangeHandler((EVEParameter)ca.comp, ca.comp.getValueAsObject());
            }
        }


    }
}
